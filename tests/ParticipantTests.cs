/*
 * Drives the participant scene as a host, end to end, and checks what appears on screen, in the
 * stored database file and in the shared game state. Every test starts from `TestWorld.Reset`,
 * which gives it a fresh world and its own database, then goes through `LogIn` alone or through
 * `Ranking`, which adds the tutorial and Begin steps. `Set` builds the session: two questions,
 * Animals and Fruits, with four tiles each. Tiles are read back through `OnScreen` in on-screen
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A participant's jobs through the participant scene as a host: log in, tutorial, begin, rank,
/// submit and wait, end and mute.
/// </summary>
public class ParticipantTests
{
    /// <summary>
    /// Each question's `flipsPerRound` list starts with `flips`, then 2, then 1. The default of 4
    /// is why the first page's instruction asks for no more than 4 moves.
    /// </summary>
    internal static SessionSettings Set(int rounds, int responses, bool useFlips = false, int flips = 4)
    {
        SessionSettings set = new SessionSettings { numRounds = rounds, responsesPerRound = responses, useFlips = useFlips };
        foreach (string text in new[] { "Animals", "Fruits" })
        {
            set.questions.Add(new Question { settings = new QuestionSettings { text = text, objects = new List<string> { text + "A", text + "B", text + "C", text + "D" }, flipsPerRound = new List<int> { flips, 2, 1 } } });
        }
        return set;
    }

    /// <summary>
    /// The `?.` makes this null, not an exception, while no QuestionScreen object exists.
    /// </summary>
    static FlipChartController Screen => GameObject.Find("QuestionScreen")?.GetComponent<FlipChartController>();

    internal static GameStateInterface GameState => GameObject.Find("GameStateInterface(Clone)").GetComponent<GameStateInterface>();

    /// <summary>
    /// Returns tile names in child order under the list, so the result is the current ranking as
    /// shown.
    /// </summary>
    internal static List<string> OnScreen(FlipChartController flipChart)
    {
        return flipChart.listController.GetComponentsInChildren<ListElement>().Select(e => e.name).ToList();
    }

    /// <summary>
    /// Starts a host on the set and logs in as ann.
    /// </summary>
    static FlipChartController LogIn(SessionSettings set, Action hosting = null)
    {
        TestWorld.Reset(set);
        EngineLoop.Load(() => ParticipantScene.Build());
        TestWorld.Run("gui Host (Server + Client)");
        // Runs after the host has started but before login, so a caller can act on the running
        // host.
        hosting?.Invoke();
        // Login only works once the button turns interactable; `Until` throws `TimeoutException`
        // if that takes more than 2000 frames.
        TestWorld.Until(() => EngineConsole.FindNamed("Log In").GetComponent<Button>().interactable);
        TestWorld.Run("type Username ann", "click Log In");
        // Looked up after login, so it finds the question screen the login handed the user to.
        return Screen;
    }

    /// <summary>
    /// Logs in, watches the tutorial, begins and gets started on page 0.
    /// </summary>
    internal static FlipChartController Ranking(SessionSettings set, Action hosting = null)
    {
        FlipChartController flipChart = LogIn(set, hosting);
        TestWorld.Run("click Show Animation");
        TestWorld.Until(() => flipChart.buttonController.beginButton.interactable);
        // The two-second wait lets the first page load before Get Started is clicked.
        TestWorld.Run("click Begin", "wait 2", "click Get Started");
        return flipChart;
    }

    [Fact]
    public void LogInWritesTheUserAndHandsItToTheQuestionScreen()
    {
        FlipChartController flipChart = LogIn(Set(1, 1));
        Assert.Equal("ann", flipChart.user.username);
        // `Stored` parses the test's database file, so this checks the user was written under
        // users/ann with the same id.
        Assert.Equal(flipChart.user.uniqueID, (string)TestWorld.Stored()["users"]["ann"]["uniqueID"]);
        Assert.Equal("Example Question", EngineConsole.FindNamed("Round Front").GetComponent<TMPro.TMP_Text>().text);
    }

    [Fact]
    public void TutorialCursorReordersTheExampleThenBeginOpens()
    {
        FlipChartController flipChart = LogIn(Set(1, 1));
        Assert.False(flipChart.buttonController.beginButton.interactable);
        TestWorld.Run("click Show Animation");
        TestWorld.Until(() => flipChart.buttonController.beginButton.interactable);
        // Two extra frames let the list settle before its order is compared with the tutorial's
        // target order.
        TestWorld.Frames(2);
        Assert.Equal(flipChart.exampleQuestionDesiredOrder, OnScreen(flipChart));
    }

    [Fact]
    public void BeginLoadsTheFirstPage()
    {
        FlipChartController flipChart = LogIn(Set(2, 1));
        TestWorld.Run("click Show Animation");
        TestWorld.Until(() => flipChart.buttonController.beginButton.interactable);
        TestWorld.Run("click Begin", "wait 2");

        string screen = EngineConsole.Screen();
        Assert.Contains("Question Front: Q1: Animals", screen);
        Assert.Contains("Round Front: Round 1", screen);
        Assert.Contains("Instruction Text: Using no more than <b>4 moves</b>", screen);
        // Four progress marks, which equals two questions times two rounds.
        Assert.Equal(4, flipChart.progressBar.progressLine.childCount);
        // The names are sorted so the assertion holds whatever order the tiles start in.
        Assert.Equal(new[] { "AnimalsA", "AnimalsB", "AnimalsC", "AnimalsD" }, OnScreen(flipChart).OrderBy(s => s));
        TestWorld.Run("click Get Started");
        Assert.True(flipChart.buttonController.submitButton.interactable);
    }

    [Fact]
    public void DragsAreCountedLimitedAndUndone()
    {
        // One move allowed, with points shown on the tiles.
        SessionSettings set = Set(1, 1, false, 1);
        set.questions[0].settings.showPoints = true;
        FlipChartController flipChart = Ranking(set);
        List<string> start = OnScreen(flipChart);
        TestWorld.Run("drag Tile(Clone)#3 Tile(Clone)#0");
        List<string> moved = OnScreen(flipChart);
        Assert.Equal(start[3], moved[0]);
        string screen = EngineConsole.Screen();
        // The tile moved to the top shows 100 points and an arrow readout of 3, the number of
        // places it rose.
        Assert.Contains($"Front Label#0: 1) {start[3]}\nEffect Label#0: Win 100 Pts\nArrow Readout#0: 3\n", screen);
        Assert.Contains("Effect Label#3: Win 40 Pts\nArrow Readout#3: 1\n", screen);
        Assert.Contains("Counter Text: No Moves left", screen);

        // No moves are left, so this drag is refused and the order stays as it was.
        TestWorld.Run("drag Tile(Clone)#3 Tile(Clone)#1");
        Assert.Equal(moved, OnScreen(flipChart));

        TestWorld.Run("click Undo");
        Assert.Equal(start, OnScreen(flipChart));

        flipChart = Ranking(Set(1, 1, true, 1));
        start = OnScreen(flipChart);
        TestWorld.Run("drag Tile(Clone)#0 Tile(Clone)#3");
        // In flip mode the drag from slot 0 to slot 3 only swaps the tile with its neighbour,
        // which uses the single flip.
        Assert.Equal(new[] { start[1], start[0], start[2], start[3] }, OnScreen(flipChart));
        Assert.Contains("Counter Text: No Flips left", EngineConsole.Screen());
        TestWorld.Run("drag Tile(Clone)#1 Tile(Clone)#0", "click Undo");
        // After the refused second drag and the Undo, the order is still the one-flip result.
        Assert.Equal(new[] { start[1], start[0], start[2], start[3] }, OnScreen(flipChart));
    }

    [Fact]
    public void SubmitSendsTheRankingAndWaitsForTheNextPage()
    {
        // Two responses are needed per page, so the host's own ranking is not enough to move on.
        FlipChartController flipChart = Ranking(Set(2, 2));
        TestWorld.Run("drag Tile(Clone)#2 Tile(Clone)#0");
        List<string> ranked = OnScreen(flipChart);
        TestWorld.Run("click Submit", "wait 1");
        Assert.Equal(ranked, GameState.pageRankings[0]);
        Assert.Equal(1, GameState.activePageID);

        // 46 seconds without a Submit leaves one response on page 1 and brings up the wait screen.
        TestWorld.Run("click Get Started", "wait 46");
        Assert.Equal(1, GameState.responsesReceivedToPage[1]);
        Assert.True(flipChart.waitScreen.gameObject.activeSelf);
        Assert.Contains("Wait Text: Waiting for 1 more responses...", EngineConsole.Screen());

        // A second user's ranking for round 0 matches page 1, which is Fruits in round 0 when
        // pages go by round. This completes the two responses, so page 2 ("Round 2") opens.
        NetworkClient.Send(new Messager.RankingMessage { ranking = ranked, shownRanking = ranked, user = new User { username = "bob", uniqueID = "2" }, round = 0 });
        TestWorld.Run("wait 2");
        Assert.False(flipChart.waitScreen.gameObject.activeSelf);
        Assert.Contains("Round Front: Round 2", EngineConsole.Screen());
    }

    [Fact]
    public void TimeRunningOutOpensTheNextPageWithItsOwnTiles()
    {
        SessionSettings set = Set(1, 1, true);
        // With its fourth object removed, Fruits has three tiles, so page 2 must rebuild the list
        // instead of keeping page 1's tiles.
        set.questions[1].settings.objects.RemoveAt(3);
        FlipChartController flipChart = Ranking(set);
        TestWorld.Run("drag Tile(Clone)#2 Tile(Clone)#0", "wait 46");
        string screen = EngineConsole.Screen();
        Assert.Contains("Question Front: Q2: Fruits", screen);
        Assert.Equal(3, OnScreen(flipChart).Count);
        Assert.Contains("Front Label#0: 1) ", screen);
        Assert.Contains("Front Label#2: 3) ", screen);
        Assert.Contains("Arrow Readout#0: \n", screen);
        Assert.Contains("Undo [button off]", screen);
        // The labels, arrows, Undo button and flip counter all start over for the new page.
        Assert.Contains("Counter Text: 4 Flips Remaining", screen);
    }

    [Fact]
    public void EndScreenFollowsTheLastPage()
    {
        FlipChartController flipChart = Ranking(Set(1, 1));
        // One round of two questions makes two pages; submitting both leads to the end screen.
        TestWorld.Run("click Submit", "wait 1", "click Get Started", "click Submit", "wait 1");
        Assert.Contains("End Text: Thank you", EngineConsole.Screen());
        Assert.False(flipChart.gameObject.activeSelf);
    }

    [Fact]
    public void MuteTogglesTheAudioSource()
    {
        LogIn(Set(1, 1));
        AudioSource audio = GameObject.Find("Audio Source").GetComponent<AudioSource>();
        TestWorld.Run("click Mute");
        Assert.True(audio.mute);
        TestWorld.Run("click Mute");
        Assert.False(audio.mute);
    }
}
