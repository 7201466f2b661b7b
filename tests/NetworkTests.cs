/*
 * Drives GameStateInterface through the participant scene, where a HUD button starts a server, a
 * host or a client. The tests check how the question set is split into pages and how rankings and
 * confidence responses are counted, aggregated and backed up. The last test checks how a client in
 * this process gets the group ranking from a server in a separate scene process. Session builds
 * the set, Start waits until pages exist, and Backup reads a session part from the database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Mirror;
using Newtonsoft.Json.Linq;
using Tamarin.FirebaseX;
using UnityEngine;
using Xunit;

/// <summary>
/// The server's jobs through the participant scene and its HUD. The network outlives
/// EngineLoop.Reset, so each test stops it after, and deletes its database file.
/// </summary>
public class NetworkTests : IDisposable
{
    /// <summary>
    /// Called by xUnit after each test and by the looping tests after each pass; when no
    /// NetworkManager is left, StopHost is skipped.
    /// </summary>
    public void Dispose()
    {
        UnityEngine.Object.FindObjectOfType<NetworkManager>()?.StopHost();
        File.Delete(Environment.GetEnvironmentVariable("FLIPCHART_DATABASE"));
    }

    static readonly List<string> Animals = new List<string> { "Elephant", "Horse", "Dog" };

    static SessionSettings Session(AggregationMechanism mechanism, bool serialLoad)
    {
        // Two questions with two rounds each; responsesPerRound = 2 is why page 0 stays active
        // after one ranking and page 1 opens after the second.
        SessionSettings s = new SessionSettings { aggregationMechanism = mechanism, serialLoad = serialLoad, useFlips = true, responsesPerRound = 2, numRounds = 2 };
        s.questions.Add(new Question { settings = new QuestionSettings { text = "Animals", objects = Animals, flipsPerRound = new List<int> { 2, 1 } } });
        s.questions.Add(new Question { settings = new QuestionSettings { text = "Fruits", objects = new List<string> { "Kiwi", "Apple" }, flipsPerRound = new List<int> { 1, 1 } } });
        return s;
    }

    /// <summary>
    /// Builds the participant scene, presses a HUD button, and runs frames until the game state is
    /// there with its pages.
    /// </summary>
    static GameStateInterface Start(string button)
    {
        EngineLoop.Load(() => ParticipantScene.Build());
        EngineConsole console = new EngineConsole(null);
        GameStateInterface gameState = null;
        console.Execute("gui " + button);
        TestWorld.RealTimeUntil(() =>
        {
            // For a client, the button is pressed again on each poll until NetworkClient is
            // active, so a first attempt that fails does not stall the wait.
            if (button == "Client" && !NetworkClient.active)
            {
                console.Execute("gui Client");
            }
            gameState = GameObject.Find("GameStateInterface(Clone)")?.GetComponent<GameStateInterface>();
            // Ready means the spawned game state has pages and, unless Server Only was pressed, a
            // local player exists.
            return gameState != null && gameState.pageSettings.Count > 0 && (button == "Server Only" || LocalPlayer() != null);
        });
        EngineLoop.Step(0.02f);
        return gameState;
    }

    static Player LocalPlayer()
    {
        // Only root objects are searched for the local player.
        return EngineLoop.Roots().Select(r => r.GetComponent<Player>()).FirstOrDefault(p => p != null && p.isLocalPlayer);
    }

    static User Named(string id)
    {
        return new User { username = id, uniqueID = id };
    }

    static JToken Backup(GameStateInterface gameState, string part)
    {
        // Blocks on the query and parses the JSON stored at Sessions/<session id>/<part>.
        return JToken.Parse(new FirebaseDatabase().QueryAsync($"Sessions/{gameState.sessionID}/{part}").Result);
    }

    [Fact]
    public void ServerLoadsTheSetIntoPagesByRoundOrByQuestion()
    {
        // Both load orders are checked against a PageQueue built from the same set, which gives
        // the expected page texts, rounds, question indexes and starting rankings.
        foreach (bool serialLoad in new[] { false, true })
        {
            SessionSettings set = Session(AggregationMechanism.full, serialLoad);
            TestWorld.Reset(set);
            GameStateInterface gameState = Start("Server Only");
            PageQueue queue = new PageQueue(set);

            Assert.True(gameState.isServer);
            Assert.NotNull(GameObject.Find("DatabaseAccessor(Clone)"));
            Assert.Contains("[gui label] <b>Server</b>", EngineConsole.Screen());
            Assert.Equal(queue.questions.Select(q => q.settings.text), gameState.pageSettings.Select(s => s.text));
            Assert.Equal(queue.rounds, gameState.pageRounds);
            Assert.Equal(queue.questions.Select(q => set.questions.IndexOf(q)), gameState.pageQuestionIDs);
            Assert.Equal(queue.questions.Select(q => q.settings.objects), gameState.pageRankings);

            // Dispose is called by hand so the next pass starts with no host and no database file.
            new EngineConsole(null).Execute("gui Stop Server");
            EngineLoop.Step(0.02f);
            Assert.False(NetworkServer.active);
            Dispose();
        }
    }

    [Fact]
    public void RankingsCountRankAndOpenTheNextPage()
    {
        TestWorld.Reset(Session(AggregationMechanism.hyperswarm, true));
        GameStateInterface gameState = Start("Host (Server + Client)");
        Player player = LocalPlayer();

        // Player a's ranking counts toward page 0, which stays active until a second response
        // arrives.
        player.LogRankingMessage(new QuestionResponse(0, Named("a"), new List<string> { "Dog", "Horse", "Elephant" }, Animals));
        Assert.Equal(1, gameState.responsesReceivedToPage[0]);
        Assert.Equal(0, gameState.activePageID);

        // A lone response is drawn as its own bootstrap sample; a page with none gives no order.
        gameState.sessionSettings.aggregationMechanism = AggregationMechanism.bootstrapping;
        // The call runs on a task with a five-second limit, so a bootstrap that never finishes
        // fails the test instead of hanging it.
        Task<List<string>> bootstrapped = Task.Run(() => gameState.GetPageRanking(1, Named("a")));
        Assert.True(bootstrapped.Wait(5000));
        Assert.Equal(new[] { "Dog", "Horse", "Elephant" }, bootstrapped.Result);
        Assert.Empty(gameState.GetPageRanking(3, Named("a")));
        // Restored before the second response so that page 0 is completed under hyperswarm.
        gameState.sessionSettings.aggregationMechanism = AggregationMechanism.hyperswarm;

        player.LogRankingMessage(new QuestionResponse(0, Named("b"), new List<string> { "Horse", "Dog", "Elephant" }, Animals));
        Assert.Equal(2, gameState.responsesReceivedToPage[0]);
        Assert.Equal(new[] { "Dog", "Horse", "Elephant" }, gameState.pageRankings[0]);
        Assert.Equal(new[] { 0, 1, 1 }, gameState.itemRankCounter[0].Take(3));
        Assert.Equal(new[] { "a", "b" }, gameState.userOrdersByQuestion[0].OrderBy(u => u));
        Assert.Equal(1, gameState.activePageID);
        // The backup keeps both responses, a before b.
        Assert.Equal(new[] { "a", "b" }, Backup(gameState, "QuestionResponses").Select(r => (string)r["user"]["uniqueID"]));

        // A swarm larger than the group wraps round it for either user.
        gameState.sessionSettings.hyperswarmSize = 3;
        Assert.Equal(gameState.pageRankings[0], gameState.GetPageRanking(1, Named("a")));
        Assert.Equal(gameState.pageRankings[0], gameState.GetPageRanking(1, Named("b")));

        // The shuffle can leave the first user anywhere, not only last.
        MethodInfo randomize = typeof(GameStateInterface).GetMethod("RandomizeHyperswarmOrder", BindingFlags.NonPublic | BindingFlags.Instance);
        // The private shuffle is reached by reflection and run 64 times with argument 1; a single
        // run whose last user differs from the user that was first before it is enough.
        bool firstNotLast = false;
        for (int i = 0; i < 64; i++)
        {
            string first = gameState.userOrdersByQuestion[0][0];
            randomize.Invoke(gameState, new object[] { 1 });
            firstNotLast |= gameState.userOrdersByQuestion[0].Last() != first;
        }
        Assert.True(firstNotLast);

        // Clipping that zeroes every count still places each item once.
        gameState.sessionSettings.aggregationMechanism = AggregationMechanism.probabilistic;
        gameState.sessionSettings.clipping = 0.6f;
        // Compared after sorting, since only which items appear is fixed, not their order.
        Assert.Equal(Animals.OrderBy(a => a), gameState.GetPageRanking(1, Named("a")).OrderBy(a => a));
    }

    [Fact]
    public void ConfidenceIsKeptAndBackedUp()
    {
        TestWorld.Reset(Session(AggregationMechanism.full, false));
        GameStateInterface gameState = Start("Host (Server + Client)");

        LocalPlayer().LogConfidenceMessage(new ConfidenceResponse(0, Named("a"), new List<float> { 0.75f }));

        Assert.Equal(new[] { 0.75f }, gameState.confidenceResponses.Single().responses);
        Assert.Equal(0.75f, (float)Backup(gameState, "ConfidenceResponses")[0]["responses"][0]);
    }

    [Fact]
    public void RemoteParticipantGetsTheGroupRankingByEachMechanism()
    {
        // Each mechanism gets a fresh store and its own server process, which is started by
        // sending Server Only through its standard input.
        foreach (AggregationMechanism mechanism in Enum.GetValues<AggregationMechanism>())
        {
            TestWorld.Reset(Session(mechanism, true));
            Process server = TestWorld.Scene("participant");
            server.StandardInput.WriteLine("gui Server Only");
            try
            {
                GameStateInterface gameState = Start("Client");
                Assert.False(gameState.isServer);
                Assert.True(gameState.sessionSettings.useFlips);

                foreach (string id in new[] { "a", "b", "c" })
                {
                    NetworkClient.Send(new Messager.RankingMessage { user = Named(id), round = 0, ranking = new List<string> { "Dog", "Horse", "Elephant" }, shownRanking = Animals });
                }
                // The three rankings pass through the separate server process, so this waits in
                // real time until the client's page count reaches 3.
                TestWorld.RealTimeUntil(() => gameState.responsesReceivedToPage[0] == 3);

                // Unanimous responses give their own order under every mechanism.
                Assert.Equal(new[] { "Dog", "Horse", "Elephant" }, gameState.GetPageRanking(1, Named("a")));
            }
            finally
            {
                // The server process is killed along with its children and waited for before
                // Dispose deletes the database file.
                server.Kill(true);
                server.WaitForExit();
                Dispose();
            }
        }
    }
}
