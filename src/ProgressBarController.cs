using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ProgressBarController - Controls the progress bar that hangs 
/// on the side of a question screen's page(s)
/// </summary>
public class ProgressBarController : MonoBehaviour
{
    /// <summary>
    /// Some variables that are loaded or can be 
    /// used to change the appearance of the prefab
    /// </summary>
    private GameObject progressPoint;
    public RectTransform progressLine;
    public Color completeColor;
    public Image finalProgressPoint;
    public RectTransform completedProgress;
    private List<GameObject> progressPointList = new List<GameObject>();

    void Start()
    {

    }

    public void Init(int numPages)
    {
        // Activate Our Game Object
        this.gameObject.SetActive(true);

        // Load our progress bar, the object which is positioned to show our
        // current progress throw the question screen
        progressPoint = Resources.Load<GameObject>("Progress Point");

        // Setup the image for the completed progress
        // bar, which measures our completed progress.
        completedProgress.GetComponent<Image>().color = completeColor;

        // Loop to create number of progress points necessary
        // for this activity.
        for (int i = 0; i < numPages; i++)
        {
            // Make new object
            GameObject po = Instantiate(progressPoint, progressLine);

            progressPointList.Add(po);

            // Points are spaced evenly across the line. For example, numPages 3 and width 400 give
            // x positions of 50, 150 and 250.
            po.transform.localPosition = new Vector3(
                (i + .5f) / (numPages + 1) * progressLine.rect.width,
                0,
                0);
        }

        // This requires numPages to be at least 1; otherwise index 0 is out of range.
        UpdateProgress(0);
    }

    /// <summary>
/// Moves the progress bar along its x axis when the currentPage
/// of the question cycle is updated to the supplied value.
/// </summary>
/// <param name="currentPage">Index of the current page of the question cycle</param>
    public void UpdateProgress(int currentPage)
    {

        // The completed bar stretches to the centre of the current point. currentPage must be
        // below the number of points.
        completedProgress.SetSizeWithCurrentAnchors(
            RectTransform.Axis.Horizontal,
            progressPointList[currentPage].transform.localPosition.x);

        // Only points before currentPage are coloured, and the current one keeps its colour.
        // Earlier points are never reverted here.
        for (int i = 0; i < currentPage; i++)
        {
            this.progressPointList[i].GetComponent<Image>().color = this.completeColor;
        }
    }
}
