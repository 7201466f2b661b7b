using UnityEngine;

/// <summary>
/// NewRoundScreenController - controls whether or not the new round screen
/// should be displayed.
/// </summary>
public class NewRoundScreenController : MonoBehaviour
{
    /// <summary>
    /// Activates the game object so it is shown
    /// </summary>
    public void ShowNewRound()
    {
        // This only shows the screen. Nothing here hides it again.
        this.gameObject.SetActive(true);
    }
}
