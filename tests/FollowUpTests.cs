/*
 * Runs follow-up questions in the participant scene as host, through ParticipantTests' Set,
 * Ranking and OnScreen helpers. Each confidence question type is answered with console commands
 * and its values are checked in the database backup. A second round then checks that the player's
 * own ranking animates into the group ranking sent by two other users.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static ParticipantTests;

/// <summary>
/// Follow-up questions and later rounds, through the participant scene as a host.
/// </summary>
public class FollowUpTests
{
    [Fact]
    public void ConfidenceAnswersReachTheServersBackup()
    {
        // Each follow-up type maps to the console commands that answer it and to the values
        // expected in its stored ConfidenceResponses entry.
        Dictionary<FollowUpQuestionType, (string[] commands, float[] expected)> cases = new Dictionary<FollowUpQuestionType, (string[], float[])>
        {
            [FollowUpQuestionType.top] = (new[] { "set \"Top Confidence\" 0.8" }, new[] { 0.8f }),
            [FollowUpQuestionType.topBot] = (new[] { "set \"Top Confidence\" 0.7", "set \"Bottom Confidence\" 0.2" }, new[] { 0.7f, 0.2f }),
            [FollowUpQuestionType.scaledRanking] = (new[] { "drag \"Confidence Slider(Clone)#1\" \"Confidence Slider(Clone)#2\"" }, new[] { 0f, 2 / 3f - 0.05f, 2 / 3f, 1f }),
        };
        foreach (KeyValuePair<FollowUpQuestionType, (string[] commands, float[] expected)> c in cases)
        {
            SessionSettings set = Set(1, 1);
            set.followUpQuestion = c.Key;
            Ranking(set);
            TestWorld.Run("click Submit");
            TestWorld.Run(c.Value.commands);
            TestWorld.Run("click Submit Confidence", "wait 2");

            // Single needs exactly one session under Sessions, so each pass relies on Ranking
            // starting from an empty store.
            JArray stored = (JArray)((JObject)TestWorld.Stored()["Sessions"]).Properties().Single().Value["ConfidenceResponses"][0]["responses"];
            Assert.Equal(c.Value.expected, stored.Select(v => (float)v), new FloatComparer());
        }
    }

    [Fact]
    public void LaterRoundAnimatesOwnRankingIntoTheGroupRanking()
    {
        FlipChartController flipChart = Ranking(Set(2, 2));
        List<string> own = OnScreen(flipChart);
        TestWorld.Run("click Submit", "wait 1");
        // Bob and Carl both send the reverse of the player's round-0 ranking, and the final assert
        // expects that order on screen.
        List<string> group = Enumerable.Reverse(own).ToList();
        foreach (string other in new[] { "bob", "carl" })
        {
            NetworkClient.Send(new Messager.RankingMessage { ranking = group, shownRanking = group, user = new User { username = other, uniqueID = other }, round = 0 });
        }
        TestWorld.Run("click Get Started", "click Submit", "wait 2");

        Assert.Contains("Round Front: Round 2", EngineConsole.Screen());
        Assert.Equal(own, OnScreen(flipChart));
        TestWorld.Run("click Show Group Ranking");
        // Get Started stays disabled while the animation runs; waiting until it is enabled, plus
        // two more frames, lets the final order settle before it is read.
        Assert.False(flipChart.buttonController.getStartedButton.interactable);
        Assert.Contains("The group made <b>3 moves</b> to your ranking last round.", EngineConsole.Screen());
        TestWorld.Until(() => flipChart.buttonController.getStartedButton.interactable);
        TestWorld.Frames(2);
        Assert.Equal(group, OnScreen(flipChart));

        TestWorld.Run("click Get Started");
        Assert.Contains("Counter Text: 2 Moves Remaining", EngineConsole.Screen());
    }

    class FloatComparer : IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => System.Math.Abs(a - b) < 0.01f;
        /// <summary>
        /// Every float hashes to 0 so that values within 0.01 of each other, which Equals treats as
        /// equal, never get different hashes.
        /// </summary>
        public int GetHashCode(float f) => 0;
    }
}
