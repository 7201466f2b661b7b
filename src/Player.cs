using Mirror;
using UnityEngine;

/// <summary>
/// Player - Sets up the local version of a player object as it receives 
/// information from the QuestionScreen about our user. This object is passed
/// to the game state object from the server that registers with our particular
/// player ID over mirror, allowing us to send ranking and score messages from
/// the game state object to the server over Mirror, and allowing the server to 
/// process them, assign them to a response object and upload them to an external
/// database unique to this study.
/// </summary>
public class Player : NetworkBehaviour
{
    public FlipChartController flipChart;
    public User user;

    Messager messager;
    void Start()
    {
        // Only the local player fetches its messager at Start. Other instances fetch it lazily in
        // the Log methods.
        if (!isLocalPlayer) return;
        SetupMessager();
    }

    private void Update()
    {
        // Polls every frame on every Player until the QuestionScreen exists. A missing object or
        // component throws, the catch swallows it, and the lookup is retried next frame.
        if (flipChart == null)
        {
            try
            {
                flipChart = GameObject.Find("QuestionScreen").GetComponent<FlipChartController>();
                flipChart.SetupPlayerReference(this);
            }
            catch { }
        }
    }

    void SetupMessager()
    {
        messager = GetComponent<Messager>();
    }

    /// <summary>
    /// LogRankingMessage - Used by game state to log ranking 
    /// messages to the server.
    /// </summary>
    /// <param name="response">Question Response instance</param>
    public void LogRankingMessage(QuestionResponse response)
    {
        // Fetched lazily because a Log call may arrive before Start, or on a non-local instance.
        if (messager == null)
        {
            SetupMessager();
        }
        // Send ranking to the server via the messager
        messager.SendRanking(response.finalList, response.initialList, response.user, response.page);
    }

    /// <summary>
    /// LogConfidenceMessage - Used by game state to log confindence 
    /// messages to the server.
    /// </summary>
    /// <param name="response">Confidence Response instance</param>
    public void LogConfidenceMessage(ConfidenceResponse response)
    {
        if (messager == null)
        {
            SetupMessager();
        }
        // Send confidence to the server via the messager
        messager.SendConfidence(response.responses, response.user, response.page);
    }

    /// <summary>
    /// This method has an empty body and does nothing.
    /// </summary>
    void MirrorProcessed() { }

}
