/*
 * Makes a vertically draggable knob on a scaled ranking display. Dragging reads only the mouse's
 * Y, turns the point into a rank through ScaledRankingController, clamps it to the range set by
 * SetMinMaxRank, and turns the rank back into a position. Every frame the knob redraws a line to
 * the left edge of its linked tile's Background child and refreshes its colour and rank label.
 * Init must run before the first Update so that the tile and controller are set.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Unity only sends OnMouseDown, OnMouseDrag and OnMouseUp to objects that have a collider.
/// </summary>
[RequireComponent(typeof(MeshCollider))]
public class Knob : MonoBehaviour
{
    public float rank;
    private float minRank;
    private float maxRank;

    private float minPos;
    private float maxPos;

    public bool freezeY;
    public GameObject tile;
    public Vector2 lineOffset;
    public Vector3 tileOffset;
    private Vector3 screenPoint;
    private Vector3 originalWorldPoint;
    private Vector3 currentWorldPoint;
    private Vector3 offset;
    private ScaledRankingController scaledRankingController;
    public Color frozenColor;
    public Color selectedColor;
    public Color normalColor;
    private Image knobImage;
    private bool isDragging = false;
    private UILineRenderer line;
    private TMP_Text rankText;

    private void OnEnable()
    {
        line = GetComponentInChildren<UILineRenderer>();
        rankText = GetComponentInChildren<TMP_Text>();
        knobImage = GetComponent<Image>();
    }

    public void Init(bool freeze, GameObject linkedObject, ScaledRankingController s)
    {
        freezeY = freeze;
        tile = linkedObject.transform.Find("Background").gameObject;
        scaledRankingController = s;
        DrawLine();
    }

    public void SetMinMaxRank(float _minRank, float _maxRank)
    {
        maxRank = _maxRank;
        minRank = _minRank;
    }

    private void DrawLine()
    {
        // Point 0 is at lineOffset in the knob's local space. Point 1 is the world x of the tile
        // rect's left edge at the tile's world y, plus tileOffset, converted into the knob's local
        // space.
        UnityEngine.Vector2[] viewPos = new UnityEngine.Vector2[2];
        viewPos[0] = UnityEngine.Vector2.zero + lineOffset;
        viewPos[1] = transform.InverseTransformPoint(
            new Vector3
            (
                tile.transform.TransformPoint(new UnityEngine.Vector3(tile.GetComponent<RectTransform>().rect.xMin, 0)).x,
                tile.transform.position.y,
                0) +
            tileOffset
        );
        line.Points = viewPos;
    }

    void Start()
    {

    }

    void Update()
    {
        DrawLine();
        UpdateColor();
        UpdateRankText();
    }

    private void UpdateRankText()
    {
        if (freezeY)
        {
            rankText.color = Color.white;
        }
        else
        {
            rankText.color = Color.black;
        }
        // Example: with numItems 3, a rank of 0 shows 1.0, 0.5 shows 2.0 and 1 shows 3.0.
        rankText.text = $"{rank * (scaledRankingController.numItems - 1) + 1:0.0}";    // add 1 to {0,1,2} based off rank
    }

    private void UpdateColor()
    {
        if (freezeY)
        {
            knobImage.color = frozenColor;
        }
        else if (isDragging)
        {
            knobImage.color = selectedColor;
        }
        else
        {
            knobImage.color = normalColor;
        }
    }

    void OnMouseDown()
    {
        screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);
        originalWorldPoint = gameObject.transform.position;
        // Stores the gap between the knob and the mouse at the knob's screen depth, so the knob
        // does not jump to the pointer when the drag starts.
        offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
        isDragging = true;
    }

    void OnMouseDrag()
    {
        if (freezeY)
        {
            return;
        }

        // Keeps the screen x and depth from the press and takes only the mouse's y, so the knob
        // moves along one vertical line.
        Vector3 curScreenPoint = new Vector3(screenPoint.x, Input.mousePosition.y, screenPoint.z);
        currentWorldPoint = Camera.main.ScreenToWorldPoint(curScreenPoint) + offset;
        float newRank = scaledRankingController.GetScaledRank(currentWorldPoint);
        Debug.Log($"New rank: {newRank}");
        // Clamps the rank into the min to max range; for example, with min 0.2 and max 0.8, a rank
        // of 0.95 becomes 0.8.
        newRank = Mathf.Max(Mathf.Min(newRank, maxRank), minRank);
        Vector3 newLocation = scaledRankingController.GetLocationFromRank(newRank);
        // Keeps the knob's x, takes y from the mapped location and sets z to 0.
        transform.position = new Vector3(transform.position.x, newLocation.y);
    }

    void OnMouseUp()
    {
        isDragging = false;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(originalWorldPoint, currentWorldPoint);
    }
}
