using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// CounterController - Used to control the counter which
/// appears in the list edit module that an dshows you how
/// many moves you have left to rearrange your list before
/// your final ranking is selected
/// </summary>
public class CounterController : MonoBehaviour
{
    // -- Interface Variables -- //
    /// <summary>
    /// Color of ticks that people haven't used yet
    /// </summary>
    public Color onColor;

    /// <summary>
    /// Color of ticks that people have used
    /// </summary>
    public Color offColor;

    /// <summary>
    /// Color of text under normal conditions
    /// </summary>
    public Color textNormal;

    /// <summary>
    /// Color of text under conditions where
    /// the user doesn't have any moves left
    /// </summary>
    public Color textError;

    /// <summary>
    /// Item we can use to scale when we zoom in and 
    /// out showing the list edit screen
    /// </summary>
    public GameObject tickParent;

    // -- Class Internal Variables -- //
    /// <summary>
    /// Reference to ticks on the screen
    /// </summary>
    private UnityEngine.UI.Image tickPrefab;
    /// <summary>
    /// Holds only the ticks made by Init. Reset destroys exactly these and empties the list.
    /// </summary>
    List<UnityEngine.UI.Image> ticks = new List<UnityEngine.UI.Image>();
    [HideInInspector]
    public int maxFlips;
    private TMPro.TMP_Text text;
    [HideInInspector]
    public bool useFlipsNotMoves = false; // Start false so we set this state once on Init
    private string type;

    /// <summary>
    /// Init - Used by flip chart controller to initialize
    /// </summary>
    /// <param name="numFlips"></param>
    /// <param name="useFlips"></param>
    public void Init(int numFlips, bool useFlips)
    {
        // This must be set before LoadTickPrefab and the type label, because both read it.
        useFlipsNotMoves = useFlips;

        // Type is used throughout the class to change the language used
        // in the counter controller.
        type = useFlipsNotMoves ? "Flips" : "Moves";

        // Gets text object reference
        text = GetComponentInChildren<TMPro.TMP_Text>();

        // Assigns max flips
        maxFlips = numFlips;

        // The prefab depends on useFlipsNotMoves, so it is reloaded on every Init in case the mode
        // changed.
        LoadTickPrefab();

        // Clear out reference to ticks from before
        Reset();

        // Creates the appropriate number of ticks
        for (int i = 0; i < numFlips; i++)
        {
            UnityEngine.UI.Image t = Instantiate(tickPrefab, tickParent.transform);
            // Assigms all ticks to on color
            t.color = onColor;

            // Add tick reference
            ticks.Add(t);
        }

        // Starts with no ticks used, so every tick is on. With numFlips 0 the text reads "No ...
        // left" straight away, because 0 >= 0.
        RedrawFlips(0);
    }

    /// <summary>
    /// Load in Tick Prefab based on if we're counting
    /// moves or flips.
    /// </summary>
    void LoadTickPrefab()
    {
        // Tick prefab springs away from counter
        if (useFlipsNotMoves)
        {
            tickPrefab = Resources.Load<UnityEngine.UI.Image>("Tick");
        }
        // Tick prefab has a static connection with the counter
        else
        {
            tickPrefab = Resources.Load<UnityEngine.UI.Image>("Move Icon");
        }
    }

    /// <summary>
    /// Destroys every image object under this counter. This is important,
    /// since otherwise if we exit out of the page, then come back in, or
    /// if we are trying to load both types of ticks over the course of
    /// an experiment, we'll have issues.
    /// </summary>
    void DestroyExistingTicks()
    {
        // This reaches every Image on this object and its active children, including ones not held
        // in ticks.
        Debug.Log("Destroying Ticks!");
        // Destroy all game object reference
        UnityEngine.UI.Image[] images = GetComponentsInChildren<UnityEngine.UI.Image>();

        foreach (var v in images)
        {
            Destroy(v.gameObject);
        }
    }

    /// <summary>
    /// RedrawFlips - Turns ticks on and off based on the supplied
    /// number of flips that have been used.
    /// </summary>
    /// <param name="flipsUsed"></param>
    public void RedrawFlips(int flipsUsed)
    {
        for (int i = 0; i < ticks.Count; i++)
        {
            // Ticks below flipsUsed are turned off. For example, 5 ticks with flipsUsed 2 gives 2
            // off and 3 on.
            if (i < flipsUsed)
            {
                // Color tick in off state
                this.ticks[i].color = offColor;
            }
            else
            {
                // Color tick in on state
                this.ticks[i].color = onColor;
            }
        }

        // Any flipsUsed at or past maxFlips shows the error text, so the count never goes
        // negative. For example, maxFlips 5 with flipsUsed 3 reads "2 Moves Remaining".
        switch (flipsUsed >= maxFlips)
        {
            case false:
                text.text = $"{maxFlips - flipsUsed} {type} Remaining";
                text.color = textNormal;
                break;
            case true:
                text.text = $"No {type} left";
                text.color = textError;
                break;
        }
    }

    /// <summary>
    /// Clears out all references 
    /// </summary>
    public void Reset()
    {
        // Destroys existing ticks
        foreach (UnityEngine.UI.Image i in ticks)
        {
            // Destroy takes effect at the end of the frame. The list is cleared at once so nothing
            // keeps using these references.
            Destroy(i.gameObject);
        }

        ticks.Clear();
    }
}
