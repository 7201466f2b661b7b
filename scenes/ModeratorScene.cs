/*
 * Builds the moderator view: a camera, a canvas, and a ModeratorController wired to its own
 * network manager, a question detail row prefab, the list parent that rows go under, and a
 * subheader text.
 */
using UnityEngine;
using static SceneKit;

/// <summary>
/// The moderator scene: ModeratorController with its own network manager, the list its rows go
/// under, the question detail row prefab and the subheader.
/// </summary>
public static class ModeratorScene
{
    public static ModeratorController Build()
    {
        GameObject camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";
        GameObject canvas = new GameObject("Canvas");

        // The row is made with no parent and becomes a prefab only once all its children exist.
        GameObject row = Make("Question Detail", null, 0, 0, 800, 40);
        row.AddComponent<QuestionDetailViewController>();
        Text("Question Text", row.transform, "", 0, 0, 400);
        GameObject details = Make("Details", row.transform, 300, 0, 400, 40);
        // Each detail gets its own child named for it, holding a text always named Value, so only
        // the parent's name tells the four apart.
        foreach (string detail in new[] { "Question ID", "Round ID", "Page", "Responses" })
        {
            Text("Value", Make(detail, details.transform).transform);
        }

        ModeratorController moderator = new GameObject("Moderator").AddComponent<ModeratorController>();
        moderator.network = NetworkPrefabs.Build("NetworkManager");
        moderator.questionDetailViewPrefab = EngineLoop.MakePrefab(row);
        moderator.listContentParent = Make("List Content", canvas.transform, 0, 200, 800, 600).transform;
        moderator.subheader = Text("Subheader", canvas.transform, "", 0, 300, 600);
        return moderator;
    }
}
