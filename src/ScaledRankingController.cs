using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.UI.Extensions; // This is where the reorderable list is housed

/// <summary>
/// ScaledRankingController - Sets up the scaled list items 
/// for rankings.
/// </summary>
public class ScaledRankingController : MonoBehaviour
{
    /// <summary>
    /// Smallest possible difference in rank between items
    /// </summary>
    public float minRankingDifference;

    /// <summary>
    /// Area within which the slider knobs are positioned
    /// </summary>
    public RectTransform slideArea;

    /// <summary>
    /// Item rendered next to the scaled ranking side slider
    /// </summary>
    public Transform sliderParent;

    /// <summary>
    /// Number of options that the user should be ranking
    /// </summary>
    public int numItems;

    /// <summary>
    /// Items that are used to render the rank orders. Added only
    /// </summary>
    List<GameObject> sliders = new List<GameObject>();

    /// <summary>
    /// listController reference
    /// </summary>
    /// 
    private ListController listController;
    /// <summary>
    /// knobPrefab - Controls the red slider knobs that are moved up and
    /// down on the left hand side.
    /// </summary>
    /// 
    private GameObject knobPrefab;

    void OnEnable()
    {
        // Runs on every enable, so the object must be enabled before Init uses listController.
        listController = GetComponentInChildren<ListController>();
        knobPrefab = (GameObject)Resources.Load("Confidence Slider");
    }

    public void Init(List<string> answerStrings)
    {
        // Create list elements in our listcontroller object
        numItems = answerStrings.Count;
        // The ListController must exist among this object's children.
        listController.Init(answerStrings, false, false); // winLoseText = false for scaled ranking controller
        // Turn off reoderable list dragging. Can't alter this screen at all
        GetComponentInChildren<ReorderableList>().IsDraggable = false;

        // Create sliders
        CreateSliders();
    }

    void CreateSliders()
    {
        List<ListElement> listElements = listController.GetListElements();
        bool freeze;
        for (int i = 0; i < listElements.Count; i++)
        {
            // The first and last knobs are always frozen, and so are even indices other than the
            // second-to-last. With 5 items, indices 0, 2 and 4 are frozen; with 4 items, only 0
            // and 3.
            freeze = ((i == 0) || (i == listElements.Count - 1)) || ((i % 2 == 0) && (!(i == listElements.Count - 2)));
            // Ranks spread evenly from 0 to 1; 5 items give 0, .25, .5, .75 and 1. A single item
            // gives 0/0, which is NaN.
            GameObject slider = CreateSlider(freeze, listElements[i].gameObject, (float)i / (listElements.Count - 1));
            sliders.Add(slider);
        }
    }

    /// <summary>
    /// CreateSlider - Used to create a slider object and link it to the 
    /// ListElement object passed as a parameter.
    /// </summary>
    /// <param name="linkedObject"></param>
    /// <returns></returns>
    GameObject CreateSlider(bool freeze, GameObject linkedObject, float fracRank)
    {
        GameObject sliderInstance = Instantiate(knobPrefab, sliderParent);
        Knob knobReference = sliderInstance.GetComponent<Knob>();
        knobReference.Init(freeze, linkedObject, this);
        Vector3 newSliderLoc = GetLocationFromRank(fracRank);
        // The knob's x comes from the slide area and only its y from the rank.
        knobReference.transform.position = new Vector3(slideArea.position.x, newSliderLoc.y);
        return sliderInstance;
    }

    /// <summary>
    /// GetLocationFromRank - Gets the position of a slider
    /// for the given rank relative to the slide area
    /// </summary>
    /// <param name="rank"></param>
    /// <returns></returns>
    public Vector3 GetLocationFromRank(float rank)
    {
        // Rank 0 maps to the top (yMax) and rank 1 to the bottom (yMin). For example, with yMin
        // -100, yMax 100 and rank .25, local y is 0.75*200-100 = 50.
        return slideArea.TransformPoint(0, ((1 - rank) * (slideArea.rect.yMax - slideArea.rect.yMin)) + slideArea.rect.yMin, 0);
    }

    /// <summary>
    /// GetScaledRank - Used to determine where an object is positioned
    /// in the scaled list (and therefore what rank it should have)
    /// </summary>
    /// <param name="g"></param>
    /// <returns></returns>
    public float GetScaledRank(GameObject g)
    {
        return GetScaledRank(g.transform.position);
    }

    /// <summary>
    /// GetScaledRank - Get ranking of an object at the specified location
    /// </summary>
    /// <param name="location"></param>
    /// <returns></returns>
    public float GetScaledRank(Vector3 location)
    {
        // The inverse of GetLocationFromRank, using only y. The result is not clamped, so it can
        // fall outside 0..1.
        return 1 - ((slideArea.InverseTransformPoint(location).y - slideArea.rect.yMin) / (slideArea.rect.yMax - slideArea.rect.yMin));
    }

    /// <summary>
    /// GetAnswers - Returns answers to scaled ranking responses
    /// </summary>
    /// <returns></returns>
    public List<float> GetAnswers()
    {
        List<float> sliderRankings = new List<float>();
        foreach (GameObject slider in sliders)
        {
            float currentRank = GetScaledRank(slider);
            sliderRankings.Add(currentRank);
        }

        Debug.Log("Creatd Scaled Rankings: " + DebugLogUtils.ListToItemizedString(sliderRankings));

        return sliderRankings;
    }

    /// <summary>
    /// Reset - Used to clear the references that the ScaleRankingController
    /// has to knobs. Should be run at the start of a new page.
    /// </summary>
    public void Reset()
    {
        // Destroys all sliders
        foreach (GameObject s in sliders)
        {
            Destroy(s);
        }

        // Removes all slider references
        sliders.Clear();
    }


    private void Update()
    {
        // Runs every frame, so knob bounds always follow the current knob positions.
        UpdateMinMaxValues();
    }

    /// <summary>
    /// UpdateMinMaxValues - Used after the another knob knob
    /// has been dropped. Needs to iterate through all relevant
    /// knobs, and alter their minimum and maximum values.
    /// </summary>
    void UpdateMinMaxValues()
    {
        // First loops through all sliders and updates what their actual
        // rankings are if they've been moved.
        foreach (GameObject s in sliders)
        {
            Knob kRef = s.GetComponent<Knob>();
            // All ranks are refreshed first so the bounds pass below reads this frame's positions,
            // not stale ones.
            kRef.rank = GetScaledRank(s);
        }

        // Then alters their min max values based on the ranks of
        // their neighbouring sliders.
        for (int i = 0; i < sliders.Count; i++)
        {
            Knob knob = sliders[i].GetComponent<Knob>();

            // Each knob must stay at least minRankingDifference from its neighbours, and the ends
            // are bounded by 0 and 1. If neighbours sit closer than twice that gap, min exceeds
            // max.
            float minRank = (i > 0) ? sliders[i - 1].GetComponent<Knob>().rank + minRankingDifference : 0.0f;
            float maxRank = (i < sliders.Count - 1) ? sliders[i + 1].GetComponent<Knob>().rank - minRankingDifference : 1.0f;

            knob.SetMinMaxRank(minRank, maxRank);
        }
    }
}
