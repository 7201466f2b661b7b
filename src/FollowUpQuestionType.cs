/// <summary>
/// The question asked after each ranking: none, confidence in the top item, in the top and bottom
/// items, or a scaled ranking of every item.
/// </summary>
public enum FollowUpQuestionType
{
    none,
    top,
    topBot,
    scaledRanking
}
