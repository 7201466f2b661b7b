/*
 * Writes the instruction text shown above the ranking list for the tutorial, the first round and
 * later group rounds. SetPolledInstructions1 stores the available and group-made move counts that
 * SetPolledInstructions2 later shows, so it has to run first on each page. ToggleInstructions
 * shows or hides the whole panel object.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class InstructionController : MonoBehaviour
{
    public TMP_Text topInstructionText;
    public ButtonController buttonController;
    public RectTransform flipChartScrollView;
    /// <summary>
    /// Cached by SetPolledInstructions1 and read only when SetPolledInstructions2 builds its
    /// message.
    /// </summary>
    int numFlipsAvailable;
    int numFlipsMadeToUserRanking;

    public void Init()
    {

    }

    public void SetOverviewInstructions() // Used in tutorial
    {
        string mainInstruction = "When using FlipChart your job is to create the best <b>ranking</b> you can "
                               + "by <b>dragging tiles</b> up and down. Click 'Show Animation' to see an example.";
        topInstructionText.text = mainInstruction;
    }

    public void SetOverviewInstructions2() // First instruction that appears after example reorder
    {
        string mainInstruction = "There's a catch: you're only allowed a <b>limited number of moves</b> (as shown in blue) each round.\n"
                               + "This means you must choose your moves carefully.";
        topInstructionText.text = mainInstruction;
    }


    /// <summary>
    /// Only the round and the response count appear in this text; the two move counts are kept for
    /// the second message.
    /// </summary>
    public void SetPolledInstructions1(int round, int responsesToLastRound, List<string> items, int numFlips, int flipsMadeToUserRanking) // To update instructions for group consensus rounds
    {
        numFlipsAvailable = numFlips;
        numFlipsMadeToUserRanking = flipsMadeToUserRanking;
        string mainInstruction = string.Format("In <b>Round {0}</b> you created the above ranking. " +
                                         "\n We combined <b>{1}</b> other users' rankings to create a Group Ranking.",
                                         round, responsesToLastRound);
        topInstructionText.text = mainInstruction;
    }

    /// <summary>
    /// A positive numMoves replaces the stored group move count, while the default -1 or a 0 keeps
    /// it. A count of 1 reads "move", and any other number, including 0, reads "moves".
    /// </summary>
    public void SetPolledInstructions2(int numMoves = -1)
    {
        if (numMoves > 0)
        {
            numFlipsMadeToUserRanking = numMoves;
        }
        string movesAvailable = (numFlipsAvailable.ToString() + " " + ((numFlipsAvailable != 1) ? "moves" : "move"));
        string movesMade = (numFlipsMadeToUserRanking.ToString() + " " + ((numFlipsMadeToUserRanking != 1) ? "moves" : "move"));
        string mainInstruction = "The group made <b>" + movesMade + "</b> to your ranking last round.";
        mainInstruction += "\nUsing no more than <b>" + movesAvailable + "</b>, optimize the order of this ranking.";
        topInstructionText.text = mainInstruction;
    }

    public void SetDefaultInstructions(int numFlips) // To update instructions for a group consensus round with no associated user rankings last round
    {// "Using no more than {0} moves, optimize the order of this list."
        string mainInstruction = string.Format("Using no more than <b>{0} moves</b>, optimize the order of this list.", numFlips);
        topInstructionText.text = mainInstruction;
    }

    /// <summary>
    /// Turns this whole object on or off, not just the text.
    /// </summary>
    public void ToggleInstructions(bool show)
    {
        gameObject.SetActive(show);
    }
}
