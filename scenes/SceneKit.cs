/*
 * Static helpers that create UI objects with a name, parent, local position and size; Text, Image
 * and Button each build on Make and add one component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Makes the UI objects that a scene file would hold: named objects at a place with a size, texts,
/// images and buttons.
/// </summary>
public static class SceneKit
{
    public static GameObject Make(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 30)
    {
        GameObject g = new GameObject(name);
        if (parent != null)
        {
            // Passing false keeps the given position local to the parent instead of preserving the
            // world position.
            g.transform.SetParent(parent, false);
        }
        g.transform.localPosition = new Vector3(x, y, 0);
        ((RectTransform)g.transform).sizeDelta = new Vector2(width, height);
        return g;
    }

    /// <summary>
    /// Texts default to 300 wide, wider than Make's default of 100.
    /// </summary>
    public static TMP_Text Text(string name, Transform parent, string text = "", float x = 0, float y = 0, float width = 300, float height = 30)
    {
        TMP_Text t = Make(name, parent, x, y, width, height).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    public static Image Image(string name, Transform parent, Color color, float x = 0, float y = 0, float width = 100, float height = 30)
    {
        Image i = Make(name, parent, x, y, width, height).AddComponent<Image>();
        i.color = color;
        return i;
    }

    /// <summary>
    /// Buttons are always 120 by 30, and a null onClick gives a button with no listener.
    /// </summary>
    public static Button Button(string name, Transform parent, UnityAction onClick, float x = 0, float y = 0)
    {
        GameObject g = Make(name, parent, x, y, 120, 30);
        Button b = g.AddComponent<Button>();
        if (onClick != null)
        {
            b.onClick.AddListener(onClick);
        }
        return b;
    }
}
