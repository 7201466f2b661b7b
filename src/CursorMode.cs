/// <summary>
/// How the group cursor looks while it reorders a list: a pointer, or a gantry that holds the tile.
/// </summary>
public enum CursorMode
{
    cursor,
    gantry
}
