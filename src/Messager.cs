/*
 * Packs a ranking submission or a list of confidence values, together with the user and round,
 * into Mirror network messages and sends them from the client over the reliable channel. The
 * server registers handlers for both message types and turns them into responses.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Messager : MonoBehaviour
{
    private GameStateInterface gameState;

    public void SendRanking(List<string> rankedList, List<string> shownList, User user, int round)
    {
        RankingMessage message = new RankingMessage()
        {
            ranking = rankedList,
            shownRanking = shownList,
            user = user,
            round = round
        };

        NetworkClient.Send(message, Channels.Reliable);
        Debug.Log($"Message sent: {message}");
    }

    public void SendConfidence(List<float> _confidence, User user, int round)
    {
        ConfidenceMessage message = new ConfidenceMessage()
        {
            confidence = _confidence,
            user = user,
            round = round
        };

        NetworkClient.Send(message, Channels.Reliable);

        Debug.Log($"Message sent: {message}");
    }

    /// <summary>
    /// Mirror serializes the fields of each message struct; both message types carry the user and
    /// round so the server can file the data.
    /// </summary>
    public struct RankingMessage : NetworkMessage
    {
        public List<string> ranking;
        public List<string> shownRanking;
        public User user;
        public int round;
    }

    public struct ConfidenceMessage : NetworkMessage
    {
        public List<float> confidence;
        public User user;
        public int round;
    }
}
