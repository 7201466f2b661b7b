using TMPro;
using UnityEngine;

/// <summary>
/// The screen shown while a participant waits for the others; it keeps the count of responses still
/// needed to open the next page current.
/// </summary>
public class WaitScreenController : MonoBehaviour
{
    public TMP_Text text;

    GameStateInterface gameState;

    public void SetActive(bool active, GameStateInterface state)
    {
        gameState = state;
        gameObject.SetActive(active);
    }

    public void UpdateWaitScreenText(int responsesNeeded)
    {
        text.text = $"Waiting for {responsesNeeded} more responses...";
    }

    void Update()
    {
        // The same figure FlipChartController.EnterWaitScreen shows, for the page after the active one.
        if (gameState != null && gameState.activePageID + 1 < gameState.numPages)
        {
            UpdateWaitScreenText(gameState.minResponsesToNextRound - gameState.GetNumResponsesToPage(gameState.activePageID + 1));
        }
    }
}
