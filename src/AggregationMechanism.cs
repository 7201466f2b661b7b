/// <summary>
/// How the server combines the rankings of a round into the group ranking of the next.
/// </summary>
public enum AggregationMechanism
{
    full,
    hyperswarm,
    bootstrapping,
    probabilistic
}
