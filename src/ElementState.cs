/// <summary>
/// Whether a list tile shows the error colour.
/// </summary>
public enum ElementState
{
    noError,
    error
}
