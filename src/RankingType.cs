/// <summary>
/// What a question's ranking orders its items by; the follow-up question names it.
/// </summary>
public enum RankingType
{
    size,
    popularity
}
