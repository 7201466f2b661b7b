/*
 * Keeps a rankable list of ListElement children and enforces a limit on how far it may be
 * reordered. Init or LoadNewList builds the elements and starts a MoveHistoryLog with the starting
 * order. Drop handlers call LogMoveNextFrame, which only sets a flag. On the next Update, the
 * sibling order is read into currentOrder, and MaybeLogMove then relabels the elements, counts
 * flips or moved items, and records the move. If the limit is exceeded, it either pulls the
 * dropped element back or undoes the move. The counter, the undo button and the element labels are
 * all refreshed from the shared currentOrder and history.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.Extensions.ReorderableList;

public class ListController : MonoBehaviour
{
    /// <summary>
    /// Every element this controller created, including any that have been dragged out of this
    /// transform; undo and move counting look them up here.
    /// </summary>
    List<ListElement> listElements;
    List<string> originalOrder;
    List<string> currentOrder;
    /// <summary>
    /// Set by LogMoveNextFrame and cleared by MaybeLogMove, so each drop is processed once.
    /// </summary>
    bool logMoveNextFrame = false;

    public Button undoButton;



    public bool illegalMoveReverts = false;
    public bool enforceFlipLimit = false;
    /// <summary>
    /// While above zero, UpdateLabels relabels without flip animations; Update lowers it by one
    /// each frame.
    /// </summary>
    public int framesToNotAnimate = 0;


    public ListElement listElementPrefab;
    bool useFlips;
    public CounterController counter;
    ListElement lastDroppedElement;
    public MoveHistoryLog moveHistory;


    public void Init(List<string> objects, bool showPoints, bool useFlipsNotMoves)
    {
        useFlips = useFlipsNotMoves;
        ListElementSettings settings = new ListElementSettings(showPoints, useFlipsNotMoves);
        DestroyAllChildren();
        CreateListElements(objects, settings);
    }

    /// <summary>
    /// Each element is unparented before Destroy because Unity destroys objects at the end of the
    /// frame, and GetComponentsInChildren would still count them until then.
    /// </summary>
    void DestroyAllChildren()
    {
        foreach (ListElement element in transform.GetComponentsInChildren<ListElement>())
        {
            element.transform.SetParent(null);
            Destroy(element.gameObject);
        }
    }

    /// <summary>
    /// Ranks are one-based, so the first name gets rank 1. The history starts with this order as
    /// its only entry, so CanUndo is false until a move is recorded.
    /// </summary>
    void CreateListElements(List<string> itemNames, ListElementSettings settings)
    {
        listElements = new List<ListElement>();
        for (int i = 0; i < itemNames.Count; i++)
        {
            ListElement listElementInstance = Instantiate(listElementPrefab, transform);
            listElementInstance.Init(itemNames[i], i + 1, settings);
            listElements.Add(listElementInstance);            
        }

        originalOrder = itemNames;
        currentOrder = itemNames;

        //make the move history.
        moveHistory = new MoveHistoryLog(originalOrder);
    }



    /// <summary>
    /// Elements dragged outside this transform are missed by DestroyAllChildren, so the stored list
    /// is destroyed as well. The flip/move mode chosen in Init is kept.
    /// </summary>
    public void LoadNewList(List<string> currentItems, bool showPoints)
    {
        DestroyAllChildren();

        //clear and destroy non-child list elements
        foreach (ListElement listElement in listElements)
        {
            Destroy(listElement.gameObject);
        }
        listElements.Clear();

        ListElementSettings settings = new ListElementSettings(showPoints, useFlips);
        CreateListElements(currentItems, settings);
    }

    /// <summary>
    /// In flips mode, if illegalMoveReverts is false, the dropped element is pulled back inside the
    /// limit before recording. Otherwise the move is recorded first and then undone if it breaks
    /// the limit. In moves mode, the dropped element is stored with the move so it counts as moved.
    /// Labels are refreshed around the legality check because hasBeenMoved, and therefore
    /// GetMoveCount, comes from the history.
    /// </summary>
    void MaybeLogMove()
    {
        if (logMoveNextFrame)
        {
            logMoveNextFrame = false;
            UpdateLabels();
            if (useFlips)
            {
                int numFlips = UpdateFlipCount();
                if (!illegalMoveReverts)
                {
                    MaybeRevertFlips(numFlips);
                    moveHistory.MaybeAddMove(currentOrder);
                }
                else
                {
                    moveHistory.MaybeAddMove(currentOrder);
                    if (IsIllegalState())
                    {
                        Undo();
                    }
                }
            }
            else
            {
                moveHistory.MaybeAddMove(currentOrder, lastDroppedElement);
                UpdateLabels();
                if (IsIllegalState())
                {
                    Undo();
                }
                UpdateLabels();
                UpdateMoveCount();
            }

            undoButton.interactable = moveHistory.CanUndo();

        }
    }

    public void MaybeRevertFlips(int numFlips)
    {
        if (enforceFlipLimit)
        {
            RevertFlips(numFlips);
        }
    }

    public void LogMoveNextFrame(ReorderableListEventStruct s)
    {
        lastDroppedElement = s.DroppedObject.GetComponent<ListElement>();
        logMoveNextFrame = true;
    }
    public void LogMoveNextFrame(ListElement droppedListElement)
    {
        lastDroppedElement = droppedListElement;
        logMoveNextFrame = true;
    }

    public void LogMoveNextFrame()
    {
        logMoveNextFrame = true;
    }



    /// <summary>
    /// The value counts frames: Update lowers it once per frame, and UpdateLabels animates only
    /// when it is zero.
    /// </summary>
    public void SetNoFlipFrames(int n)
    {
        framesToNotAnimate = n;
        Debug.Log("No flip: ");
    }

    /// <summary>
    /// Ranks follow the current child order, so elements dragged out of this transform get no new
    /// rank.
    /// </summary>
    public void UpdateLabels()
    {
        int currentRank = 1;
        foreach (ListElement element in GetComponentsInChildren<ListElement>())
        {
            element.UpdateRank(currentRank,  true, framesToNotAnimate == 0);
            currentRank++;
        }

        if (!useFlips)
        {
            foreach (ListElement element in listElements)
            {
                element.hasBeenMoved = moveHistory.HasItemBeenMoved(element);
            }
        }
    }

    /// <summary>
    /// currentOrder is read before MaybeLogMove, so a drop is logged with the order it left.
    /// </summary>
    private void Update()
    {
        currentOrder = GetComponentsInChildren<ListElement>().Select(o => o.name).ToList();
        MaybeLogMove();

        if(framesToNotAnimate > 0)
        {
            framesToNotAnimate--;
        }
    }

    int CalculateCurrentFlips()
    {
        return CalculateFlips(originalOrder, currentOrder);
    }

    /// <summary>
    /// Sums how far each item of order1 has moved later in order2. Example: [A,B,C] to [B,C,A]
    /// gives A 0→2 = 2, while B and C moved earlier and add nothing, so the total is 2. An item
    /// missing from order2 gets index -1 and adds nothing.
    /// </summary>
    public static int CalculateFlips(List<string> order1, List<string> order2)
    {
        int totalFlips = 0;
        for (int i = 0; i < order1.Count; i++)
        {
            var targetIndex = order2.FindIndex(o => o == order1[i]);

            if (targetIndex > i)
            {
                totalFlips += (targetIndex - i);
            }
        }
        return totalFlips;
    }

    /// <summary>
    /// dragging only matters in moves mode, where it counts the element currently being dragged as
    /// one extra move.
    /// </summary>
    public int UpdateFlipCount(bool dragging = false)
    {
        if (useFlips)
        {
            currentOrder = GetCurrentOrder();
            int numFlips = CalculateCurrentFlips();
            counter.RedrawFlips(numFlips);
            return numFlips;
        }
        else
        {
            return UpdateMoveCount(dragging);
        }




    }

    public int UpdateMoveCount(bool dragging = false)
    {

        int numMoves = GetMoveCount() + (dragging ? 1 : 0);
        counter.RedrawFlips(numMoves);
        return numMoves;
    }

    public int GetMoveCount()
    {
        int numMoves = 0;
        foreach (ListElement element in listElements)
        {
            if (element.hasBeenMoved)
            {
                numMoves++;
            }
        }
        return numMoves;
    }

    /// <summary>
    /// Puts back the elements that were moved on the current move. 
    /// this could technically cause issues in theory, but if any move is ever legal, 
    /// it should be the fastest way to do things
    /// </summary>
    /// <param name="numFlips"></param>
    private void RevertFlips(int numFlips)
    {
        // Example: maxFlips 4 and 6 flips gives 2, so the dropped element is moved back two slots.
        int exceededFlipsBy = numFlips - counter.maxFlips;

        //then we've made an illegal move;
        if (exceededFlipsBy > 0)
        {
            RevertIllegalMove(exceededFlipsBy);
        }
    }

    /// <summary>
    /// Returns true if they have broken any rules
    /// </summary>
    /// <returns></returns>
    public bool IsIllegalState()
    {
        if (!enforceFlipLimit)
        {
            return false;
        }

        if (useFlips)
        {
            currentOrder = GetCurrentOrder();
            int numFlips = CalculateCurrentFlips();
            return numFlips > counter.maxFlips;
        }
        else
        {
            int numFlips = GetMoveCount();
            return numFlips > counter.maxFlips;
        }
    }

    private void RevertIllegalMove(int exceededFlipsBy)
    {
        // The latest history entry still holds the order from before this drop, because this runs
        // before MaybeAddMove. lastDroppedElement must be set.
        int lastIndex = moveHistory.GetCurrentMove().FindIndex(o => o == lastDroppedElement.name);
        int newIndex = currentOrder.FindIndex(o => o == lastDroppedElement.name);

        Debug.Log(string.Format("Original location: {0}, Current Location: {1}", lastIndex, newIndex));

        // The element is moved back toward where it came from. Example: lastIndex 1, newIndex 5
        // and an excess of 2 place it at 3; a move upward from 5 to 1 goes back to 3 as well.
        int newPosition = (newIndex > lastIndex) ? (newIndex - exceededFlipsBy) : (newIndex + exceededFlipsBy);
        lastDroppedElement.gameObject.transform.SetSiblingIndex(newPosition);
        currentOrder = GetComponentsInChildren<ListElement>().Select(o => o.name).ToList();
        UpdateLabels();
        UpdateFlipCount();
    }

    public void AnimateNewRound(float baseDelay, float delayPerElement, float delayToEnd, float speed)
    {
        int i = 0;
        string lastElementFlipped = "";

        foreach (ListElement element in listElements)
        {
        }


        ScrollRect scrollview = GetComponentInParent<ScrollRect>();
        RectTransform rectTransform = GetComponentInParent<RectTransform>();
        RectTransform rectTransformContent = GetComponent<RectTransform>();
        if (i > 0 && rectTransformContent.rect.height > rectTransform.rect.height)
        {
            int index = listElements.FindIndex(o => o.name == lastElementFlipped);
            Debug.Log("todo: animate scrollbar");
        }
    }


    /// <summary>
    /// Counts the positions whose item differs from the starting order; for example, [A,B,C]
    /// against [B,A,C] gives 2. It expects both lists to be the same length.
    /// </summary>
    public int CalculateNumToFlip()
    {
        currentOrder = GetCurrentOrder();
        int numFlips = 0;
        for (int i = 0; i < currentOrder.Count;  i++)
        {
            if(currentOrder[i] != originalOrder[i])
            {
                numFlips++;
            }
        }
        return numFlips;
    }

    /// <summary>
    /// The first history entry is never removed, so undo with no moves returns the starting order.
    /// Each name is matched to an element in listElements, and siblings are reordered to fit.
    /// </summary>
    public void Undo()
    {
        var newOrder = moveHistory.Undo();
        undoButton.interactable = moveHistory.CanUndo();

        for(int i = 0; i < newOrder.Count; i++)
        {
            ListElement element = listElements.Find(o => o.name == newOrder[i]);
            element.transform.SetSiblingIndex(i);            
        }
        currentOrder = newOrder;
        UpdateLabels();
        UpdateFlipCount();
    }

    /// <summary>
    /// Returns the cached order from the last Update or the last reorder; the hierarchy is not read
    /// again.
    /// </summary>
    public List<string> GetCurrentOrder()
    {
        return currentOrder;
    }

    public List<ListElement> GetListElements()
    {
        return listElements;
    }
}
