/*
 * Checks the ranking rules directly on plain objects: flip counting, move history with undo, page
 * ordering and flip limits per list size. Only the move-history test creates an engine object. The
 * assembly attribute turns off parallel test runs, because these tests share static engine state
 * and environment variables.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Rules the jobs rest on that need no running scene.
/// </summary>
public class RuleTests
{
    static Question MakeQuestion(string text, params string[] objects)
    {
        // Every round limit starts at 9, so a limit that was left unchanged is easy to spot.
        return new Question { settings = new QuestionSettings { text = text, objects = objects.ToList(), flipsPerRound = new List<int> { 9, 9, 9 } } };
    }

    [Fact]
    public void CalculateFlipsCountsDownwardSteps()
    {
        // Going from A,B,C to C,A,B is expected to cost 2 flips, and an unchanged order costs 0.
        Assert.Equal(2, ListController.CalculateFlips(new List<string> { "A", "B", "C" }, new List<string> { "C", "A", "B" }));
        Assert.Equal(0, ListController.CalculateFlips(new List<string> { "A", "B" }, new List<string> { "A", "B" }));
    }

    [Fact]
    public void MoveHistoryKeepsItsStartAndForgetsUndoneMoves()
    {
        // Clears the engine world before the tile object is created in it.
        EngineLoop.Reset();
        ListElement dog = new GameObject("Tile").AddComponent<ListElement>();
        dog.name = "Dog";
        MoveHistoryLog log = new MoveHistoryLog(new List<string> { "Cat", "Dog" });

        // Adding a move identical to the starting order gives nothing to undo.
        log.MaybeAddMove(new List<string> { "Cat", "Dog" });
        Assert.False(log.CanUndo());

        log.MaybeAddMove(new List<string> { "Dog", "Cat" }, dog);
        Assert.True(log.HasItemBeenMoved(dog));
        Assert.Equal(new List<string> { "Cat", "Dog" }, log.Undo());
        Assert.False(log.HasItemBeenMoved(dog));
        // Undoing again at the start returns the start order, and the history is left holding only
        // that one entry.
        Assert.Equal(new List<string> { "Cat", "Dog" }, log.Undo());
        Assert.Single(log.GetMoveHistory());
    }

    [Fact]
    public void PageQueueOrdersPagesByRoundOrByQuestion()
    {
        Question a = MakeQuestion("A", "x", "y");
        Question b = MakeQuestion("B", "x", "y");
        SessionSettings settings = new SessionSettings { numRounds = 2, questions = new List<Question> { a, b } };

        PageQueue byRound = new PageQueue(settings);
        Assert.Equal(new[] { a, b, a, b }, byRound.questions);
        Assert.Equal(new[] { 0, 0, 1, 1 }, byRound.rounds);
        // By default, pages alternate between questions round by round, and only round 0 pages
        // start ready.
        Assert.Equal(new[] { true, true, false, false }, byRound.ready);

        settings.serialLoad = true;
        PageQueue byQuestion = new PageQueue(settings);
        Assert.Equal(new[] { a, a, b, b }, byQuestion.questions);
        Assert.Equal(new[] { 0, 1, 0, 1 }, byQuestion.rounds);
        // With `serialLoad`, each question's rounds come together, and only each question's first
        // round starts ready.
        Assert.Equal(new[] { true, false, true, false }, byQuestion.ready);
    }

    [Fact]
    public void RecalculateFlipCountSetsLimitsForCoveredSizesOnly()
    {
        Question five = MakeQuestion("Q", "a", "b", "c", "d", "e");
        five.RecalculateFlipCount();
        // Five objects give limits of 6, 2 and 1. Two objects leave the 9s in place, because that
        // size is not covered.
        Assert.Equal(new List<int> { 6, 2, 1 }, five.settings.flipsPerRound);

        Question two = MakeQuestion("Q", "a", "b");
        two.RecalculateFlipCount();
        Assert.Equal(new List<int> { 9, 9, 9 }, two.settings.flipsPerRound);
    }
}
