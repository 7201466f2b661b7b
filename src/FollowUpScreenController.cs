using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The follow-up question after a ranking: a confidence slider for the top item, sliders for the top
/// and bottom items, or a scaled ranking of every item.
/// </summary>
public class FollowUpScreenController : MonoBehaviour
{
    public TMP_Text questionText;
    public Slider topSlider;
    public Slider bottomSlider;
    public ScaledRankingController scaledRanking;

    FollowUpQuestionType shown = FollowUpQuestionType.none;

    public void EnableTopQuestion(string top, RankingType rankingType)
    {
        Show(FollowUpQuestionType.top);
        questionText.text = $"How confident are you that <b>{top}</b> is first by {rankingType}?";
    }

    public void EnableTopAndBotQuestion(string top, string bottom, RankingType rankingType)
    {
        Show(FollowUpQuestionType.topBot);
        questionText.text = $"How confident are you that <b>{top}</b> is first and <b>{bottom}</b> is last by {rankingType}?";
    }

    public void EnableScaledRanking(List<string> ranking)
    {
        Show(FollowUpQuestionType.scaledRanking);
        questionText.text = "Move the knobs to show how far apart the items are.";
        scaledRanking.Reset();
        scaledRanking.Init(ranking);
    }

    /// <summary>
    /// The answers to the question shown: the slider values, or the scaled ranking's ranks.
    /// </summary>
    public List<float> GetResponses()
    {
        switch (shown)
        {
            case FollowUpQuestionType.top:
                return new List<float>() { topSlider.value };
            case FollowUpQuestionType.topBot:
                return new List<float>() { topSlider.value, bottomSlider.value };
            case FollowUpQuestionType.scaledRanking:
                return scaledRanking.GetAnswers();
            default:
                return new List<float>();
        }
    }

    void Show(FollowUpQuestionType type)
    {
        shown = type;
        topSlider.gameObject.SetActive(type != FollowUpQuestionType.scaledRanking);
        bottomSlider.gameObject.SetActive(type == FollowUpQuestionType.topBot);
        scaledRanking.gameObject.SetActive(type == FollowUpQuestionType.scaledRanking);
    }
}
