using TMPro;
using UnityEngine;

/// <summary>
/// Counts a page's time down while it runs and is not paused, and shows the time left.
/// </summary>
public class TimerController : MonoBehaviour
{
    public TMP_Text text;

    float secondsLeft;
    bool running = false;
    bool paused = false;

    public void Init(float seconds, bool startPaused)
    {
        secondsLeft = seconds;
        paused = startPaused;
        running = true;
        UpdateDisplay();
    }

    public void Pause(bool pause)
    {
        paused = pause;
    }

    public void Stop()
    {
        running = false;
    }

    /// <summary>
    /// True once the time has run out while the timer runs.
    /// </summary>
    public bool IsFinished()
    {
        return running && secondsLeft <= 0;
    }

    public void UpdateDisplay()
    {
        int seconds = Mathf.Max(0, (int)System.Math.Ceiling(secondsLeft));
        text.text = $"{seconds / 60}:{seconds % 60:00}";
    }

    void Update()
    {
        if (running && !paused && secondsLeft > 0)
        {
            secondsLeft -= Time.deltaTime;
            UpdateDisplay();
        }
    }
}
