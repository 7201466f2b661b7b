/*
 * Serializable per-question configuration: prompt text, items to rank, flipsPerRound, points
 * display, ranking type, and a time limit defaulting to 90.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class QuestionSettings
{
    public string text;
    public List<int> flipsPerRound;
    public List<string> objects;
    public bool showPoints;
    public int timeLimit = 90;
    public RankingType rankingType;
}
