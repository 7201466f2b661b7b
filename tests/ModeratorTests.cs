/*
 * Starts a host in this process and a moderator scene as a second process, and submits one
 * ranking. It then asks the moderator to print its screen and checks the per-page values and the
 * online-user count it shows.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Mirror;
using Xunit;

/// <summary>
/// The moderator screen: a moderator process joins a host and mirrors its pages.
/// </summary>
public class ModeratorTests
{
    [Fact]
    public void ModeratorShowsEachPageAndTheUsersOnline()
    {
        ConcurrentQueue<string> screen = new ConcurrentQueue<string>();
        Process moderator = null;
        try
        {
            ParticipantTests.Ranking(ParticipantTests.Set(2, 1), () =>
            {
                moderator = TestWorld.Scene("moderator", screen);
                // Two server connections mean the host's own client and the moderator have both
                // joined.
                TestWorld.RealTimeUntil(() => NetworkServer.connections.Count == 2);
            });
            TestWorld.Run("click Submit");
            Stopwatch settle = Stopwatch.StartNew();
            TestWorld.RealTimeUntil(() => settle.Elapsed.TotalSeconds > 1.5);
            // The moderator prints its screen lines on request, and the wait lasts until the
            // Subheader line has arrived.
            moderator.StandardInput.WriteLine("screen");
            TestWorld.RealTimeUntil(() => screen.Any(l => l != null && l.StartsWith("Subheader")));
        }
        finally
        {
            moderator?.Kill(true);
        }

        string shown = string.Join("\n", screen);
        Assert.Contains("Question Text#0: Animals\nValue#0: 1\nValue#1: 1\nValue#2: 1\nValue#3: 1\n", shown);
        Assert.Contains("Question Text#3: Fruits\nValue#12: 2\nValue#13: 2\nValue#14: 4\nValue#15: 0\n", shown);
        Assert.Contains("Subheader: Moderator Interface    |    Users Online: 1", shown);
    }
}
