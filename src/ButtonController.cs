using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the question screen's buttons: Begin, Get Started and the ranking's Submit. The
/// get-started button is set by FlipChartController and the group cursor themselves.
/// </summary>
public class ButtonController : MonoBehaviour
{
    public Button beginButton;
    public Button getStartedButton;
    public Button submitButton;

    /// <summary>
    /// Turns off the begin button and the ranking controls.
    /// </summary>
    public void DisableAllButtons()
    {
        beginButton.interactable = false;
        submitButton.interactable = false;
    }

    /// <summary>
    /// Turns the ranking controls on.
    /// </summary>
    public void EnableControlButtons()
    {
        submitButton.interactable = true;
    }
}
