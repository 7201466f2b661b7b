/*
 * Asset holding one question's settings and collected responses. RecalculateFlipCount replaces
 * settings.flipsPerRound with a fixed list chosen by the number of objects: two values for 3
 * objects and three values for 4 to 10. For any other count it only logs a message and leaves the
 * existing list unchanged. It requires settings and settings.objects to be set.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu()]
public class Question : ScriptableObject
{
    public QuestionSettings settings;

    public List<QuestionResponse> responses = new List<QuestionResponse>();
    public List<List<string>> roundRankings = new List<List<string>>();

    public void RecalculateFlipCount()
    {
        switch (settings.objects.Count)
        {
            case 3:
                this.settings.flipsPerRound = new List<int>() { 2, 1 };
                break;
            case 4:
                this.settings.flipsPerRound = new List<int>() { 4, 2, 1 };
                break;
            case 5:
                this.settings.flipsPerRound = new List<int>() { 6, 2, 1 };
                break;
            case 6:
                this.settings.flipsPerRound = new List<int>() { 9, 2, 1 };
                break;
            case 7:
                this.settings.flipsPerRound = new List<int>() { 12, 3, 1 };
                break;
            case 8:
                this.settings.flipsPerRound = new List<int>() { 16, 4, 1 };
                break;
            case 9:
                this.settings.flipsPerRound = new List<int>() { 20, 5, 1 };
                break;
            case 10:
                this.settings.flipsPerRound = new List<int>() { 25, 6, 1 };
                break;
            default:
                Debug.Log("Not able to recaulculate Flip Count");
                break;
        }
    }
}
