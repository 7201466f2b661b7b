using UnityEngine;

/// <summary>
/// The moderator scene (to come).
/// </summary>
public static class ModeratorScene
{
    public static void Build()
    {
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
    }
}
