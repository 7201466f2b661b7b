/*
 * Toggles an audio source's mute on click and shows the state by recolouring the label and bell
 * and showing or hiding the cross.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class MuteButton : MonoBehaviour, IPointerClickHandler
{
    private bool muted = false;
    public TMP_Text text;
    public Image bell;
    public Image cross;
    public AudioSource audioSource;

    public Color mutedColor;
    public Color unmutedColor;

    // Start is called before the first frame update
    void Start()
    {
        // Runs once at start so the visuals and audio match the unmuted default before any click.
        UpdateDisplay();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        muted = !muted;
        UpdateDisplay();
    }

    void UpdateDisplay()
    {
        if (muted)
        {
            text.color = mutedColor;
            bell.color = mutedColor;
            cross.gameObject.SetActive(true);
            audioSource.mute = true;
        }
        else
        {
            text.color = unmutedColor;
            bell.color = unmutedColor;
            cross.gameObject.SetActive(false);
            audioSource.mute = false;
        }
    }
}
