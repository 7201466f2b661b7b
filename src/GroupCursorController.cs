/*
 * Drives an on-screen cursor image that shows a list being reordered by dragging its tiles. The
 * reorder methods work out a sequence of moves against a working copy of the current order. For
 * each move they push a series of waypoints into trajectoryQueue. Every frame, Update asks the
 * queue for the next position and turns the head waypoint's dragging flag into synthetic UI
 * pointer and drag events on the tile under the cursor. Start must run first, because it finds the
 * cursor image and seeds the queue at restPosition. The finish button becomes interactable once
 * the queue is empty.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class GroupCursorController : MonoBehaviour
{
    /// <summary>
    /// Added to each list element's world position to get the point where the cursor grabs and
    /// drops.
    /// </summary>
    public Vector3 offset;
    public CursorTrajectoryQueue trajectoryQueue = new CursorTrajectoryQueue();
    public Vector3 restPosition;
    /// <summary>
    /// Used as the per-waypoint speed: ballisticSpeed for the fast approach legs, fineSpeed for the
    /// short corrective legs and the holds.
    /// </summary>
    public float ballisticSpeed = 10f;
    public float fineSpeed = 2f;
    /// <summary>
    /// Minimum time, in seconds, that the cursor holds on the grab and drop points before moving
    /// on.
    /// </summary>
    public float restTime = .5f;
    /// <summary>
    /// Radius of the random miss added to the fast approach legs in cursor mode.
    /// </summary>
    public float ballisticError = 3f;
    /// <summary>
    /// Fixed shift used instead of the random miss in gantry mode; it is also applied after the
    /// grab and after the release.
    /// </summary>
    public Vector3 gantryDraggingOffset;
    public CursorMode mode;
    private Button enableOnFinishButton;
    private Animator animator;

    /// <summary>
    /// Chooses the greedy reorder in ReorderListV2 over the one-item-at-a-time pass in ReorderList.
    /// </summary>
    public bool useV2Order = true;
    [SerializeField]
    private bool isDragging = false;
    private GameObject draggingObject;
    private GameObject cursor;
    public GraphicRaycaster graphicRaycaster;
    public Sprite gantrySprite;
    public Sprite cursorSprite;
    void Start()
    {
        // Takes the first Image found on this object or its children as the cursor that is moved
        // and restyled.
        cursor = GetComponentInChildren<Image>().gameObject;
        trajectoryQueue.Init(restPosition);
    }

    // Update is called once per frame
    void Update()
    {
        MoveAlongTrajectory();
        MaybeSetButtonActive();
    }

    private void MaybeSetButtonActive()
    {
        // The button is only set by a reorder call, and it becomes interactable once every queued
        // waypoint has been used up.
        if (enableOnFinishButton != null & trajectoryQueue.trajectory.Count == 0)
        {
            enableOnFinishButton.interactable = true;
        }
    }

    /// <summary>
    /// Restyles the cursor image; the pivot decides which point of the sprite sits on the tracked
    /// position: the top-left corner for the pointer sprite, the middle of the left edge for the
    /// gantry sprite.
    /// </summary>
    public void SetMode(CursorMode _mode)
    {
        mode = _mode;
        if (mode == CursorMode.cursor)
        {
            cursor.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
            cursor.GetComponent<RectTransform>().localScale = .6f * Vector3.one;

            cursor.GetComponent<Image>().sprite = cursorSprite;
        }
        if (mode == CursorMode.gantry)
        {
            cursor.GetComponent<RectTransform>().pivot = new Vector2(0, .5f);
            cursor.GetComponent<RectTransform>().localScale = 1.8f * Vector3.one;

            cursor.GetComponent<Image>().sprite = gantrySprite;
        }
    }

    public async void DemonstrateReorder(List<ListElement> listElements, List<string> oldOrder, List<string> newOrder, Button _enableOnFinishButton, Animator _animator)
    {
        animator = _animator;
        // Forwards the call with a 2.5 second first hold at the rest position; the reorder method
        // also hands the animator on to the queue.
        ReorderList(listElements, oldOrder, newOrder, _enableOnFinishButton, animator, 2.5f);
    }


    /// <summary>
    /// Greedy reorder: while the working copy differs from desiredOrder, it tries moving each
    /// misplaced item straight to its desired index, scores each try with
    /// ListController.CalculateFlips, commits the lowest-scoring move and queues its drag. Example:
    /// old [A, B, C], desired [B, C, A]; trying A removes it to give [B, C], then inserts it at
    /// index 2 to give [B, C, A]. desiredOrder must hold every item of oldOrder, or IndexOf returns
    /// -1.
    /// </summary>
    public void ReorderListV2(List<ListElement> listElements, List<string> oldOrder, List<string> desiredOrder, Button _enableOnFinishButton, Animator _animator, float startDelay = 1f)
    {
        enableOnFinishButton = _enableOnFinishButton;
        trajectoryQueue.animator = _animator;
        string printStr = $"REORDERING: \n\n OLD: \n";
        foreach (string s in oldOrder)
        {
            printStr += s + "\n";
        }
        printStr += $"\nDESIRED NEW: \n";
        foreach (string s in desiredOrder)
        {
            printStr += s + "\n";
        }
        Debug.Log(printStr);
        // The first waypoint brings the cursor back to restPosition and keeps it there for at
        // least startDelay seconds before any drag begins.
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, startDelay));

        // Moves are simulated on this copy so the caller's list is left as it was.
        List<string> oldOrderCopy = new List<string>();
        foreach (string s in oldOrder)
        {
            oldOrderCopy.Add(s);
        }
        List<string> proposedFutureArray = new List<string>();
        List<int> flips = new List<int>();
        while (!Enumerable.SequenceEqual(oldOrderCopy, desiredOrder))
        {
            int bestSoFarScore = ListController.CalculateFlips(oldOrderCopy, desiredOrder);
            // Starting the threshold one above the current score accepts any candidate that does
            // not raise the score; the strict comparison keeps the earliest of several equally
            // scored items.
            int bestScore = bestSoFarScore + 1;
            string bestItemToMove = "";
            for (int i = 0; i < oldOrderCopy.Count; i++)
            {
                if (oldOrderCopy[i] != desiredOrder[i])
                {
                    proposedFutureArray.Clear();
                    foreach (string s in oldOrderCopy)
                    {
                        proposedFutureArray.Add(s);
                    }
                    // Remove takes out only the first match, so item names are expected to be
                    // distinct.
                    proposedFutureArray.Remove(oldOrderCopy[i]);
                    proposedFutureArray.Insert(desiredOrder.IndexOf(oldOrderCopy[i]), oldOrderCopy[i]);

                    int newFlips = ListController.CalculateFlips(proposedFutureArray, desiredOrder);
                    flips.Add(newFlips);

                    if (newFlips < bestScore)
                    {
                        bestItemToMove = oldOrderCopy[i];
                        bestScore = newFlips;
                    }

                    Debug.Log($"Proposed move: {oldOrderCopy} -> {proposedFutureArray}, {bestSoFarScore}, {newFlips}");
                }

            }
            // listElements are treated as fixed slots by index: the drag starts at the slot where
            // the item sits now and ends at the slot of its desired index.
            int fromIndex = oldOrderCopy.FindIndex(o => o == bestItemToMove);
            int toIndex = desiredOrder.FindIndex(o => o == bestItemToMove);
            Vector3 startDragPosition = listElements[fromIndex].transform.position + offset;
            Vector3 endDropPosition = listElements[toIndex].transform.position + offset;

            AddMovements(startDragPosition, endDropPosition);

            // Applies the chosen move to the working copy the same way it was simulated, so the
            // next pass scores from the new order.
            oldOrderCopy.Remove(bestItemToMove);
            oldOrderCopy.Insert(desiredOrder.IndexOf(bestItemToMove), bestItemToMove);
            Debug.Log($"done 1");
        }
        
        // The last waypoint parks the cursor back at restPosition with no extra hold.
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, 0f));
        Debug.Log($"End");
    }


    /// <summary>
    /// Simple reorder: walks desiredOrder from the front and, for each item not already in place,
    /// drags it from its current slot to its target slot, then repeats that change in the working
    /// copy. Example: old [A, B, C], desired [C, A, B]; index 0 finds C at 2 and queues one drag
    /// from slot 2 to slot 0, giving [C, A, B], after which A and B are already in place.
    /// </summary>
    public void ReorderList(List<ListElement> listElements, List<string> oldOrder, List<string> desiredOrder, Button _enableOnFinishButton, Animator _animator, float startDelay = 1f)
    {
        if (useV2Order)
        {
            ReorderListV2(listElements, oldOrder, desiredOrder, _enableOnFinishButton, _animator, startDelay);
            return;
        }
        
        enableOnFinishButton = _enableOnFinishButton;
        trajectoryQueue.animator = _animator;
        string printStr = $"REORDERING: \n\n OLD: \n";
        foreach (string s in oldOrder)
        {
            printStr += s + "\n";
        }
        printStr += $"\nDESIRED NEW: \n";
        foreach (string s in desiredOrder)
        {
            printStr += s + "\n";
        }
        Debug.Log(printStr);

        // Add movements so that each file gets moved into its desired place in order
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, startDelay));

        List<string> oldOrderCopy = new List<string>();
        foreach (string s in oldOrder)
        {
            oldOrderCopy.Add(s);
        }
        for (int desiredOrderIndex = 0; desiredOrderIndex < desiredOrder.Count; desiredOrderIndex++)
        {
            int fromIndex = oldOrderCopy.FindIndex(o => o == desiredOrder[desiredOrderIndex]);
            int toIndex = desiredOrderIndex;
            if (fromIndex == toIndex)
            {
                continue;
            }
            Vector3 startDragPosition = listElements[fromIndex].transform.position + offset;
            Vector3 endDropPosition = listElements[toIndex].transform.position + offset;

            AddMovements(startDragPosition, endDropPosition);

            // Earlier indices are already settled, so removing and reinserting only shifts items
            // at or after toIndex, and later lookups keep matching the order on screen.
            oldOrderCopy.RemoveAt(fromIndex);
            oldOrderCopy.Insert(toIndex, desiredOrder[desiredOrderIndex]);
        }
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(restPosition, false, ballisticSpeed, 0f));
    }

    /// <summary>
    /// The result is added to the fast legs so the cursor first lands near the target rather than
    /// on it; in cursor mode each call draws a new random point.
    /// </summary>
    private Vector3 GetInitialError()
    {
        if (mode == CursorMode.cursor)
        {
            return Random.insideUnitSphere * ballisticError;
        }
        else
        {
            return gantryDraggingOffset;
        }
    }

    /// <summary>
    /// Queues one full drag: a fast approach to near the start, a fine move onto it, and a hold
    /// with dragging set, which is the waypoint that triggers begin-drag. Then a fast carry to near
    /// the end while dragging, a fine move onto it, and a release and hold. In gantry mode an extra
    /// offset leg follows both the grab and the release.
    /// </summary>
    private void AddMovements(Vector3 startPosition, Vector3 endPosition)
    {
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition + GetInitialError(), false, ballisticSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition, false, fineSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition, true, fineSpeed, restTime));
        if (mode == CursorMode.gantry)
        {
            trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(startPosition + GetInitialError(), true, fineSpeed));
        }
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition + GetInitialError(), true, ballisticSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition, true, fineSpeed));
        trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition, false, fineSpeed, restTime));
        if (mode == CursorMode.gantry)
        {
            trajectoryQueue.trajectory.Add(new CursorTrajectoryItem(endPosition + GetInitialError(), false, fineSpeed));
        }
    }

    public void MoveAlongTrajectory()
    {
        // The cursor is moved first so the raycast and pointer events below use this frame's
        // position.
        cursor.transform.position = trajectoryQueue.UpdatePosition();

        // Drag start: the head waypoint wants dragging but no drag is active, so the code finds
        // the tile under the cursor and starts one.
        if (trajectoryQueue.trajectory.Count > 0 && trajectoryQueue.trajectory[0].dragging && !isDragging)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            graphicRaycaster.Raycast(GetPointerEventData(true), results);
            // When more than one UI element is hit, the last hit whose parent is tagged Tile
            // becomes the drag target; otherwise draggingObject keeps its earlier value.
            if (results.Count > 1)
            {
                string results_str = $"List of {results.Count} Hits: ";
                foreach (RaycastResult result in results)
                {
                    results_str += "\n" + result.gameObject.name;
                    if (result.gameObject.transform.parent.tag == "Tile")
                    {
                        draggingObject = result.gameObject.transform.parent.gameObject;
                    }
                }
            }

            // Sends enter, then down, then begin-drag, in the order a real pointer produces them.
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerEnterHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.beginDragHandler);
            
            isDragging = true;
            Debug.Log($"Dragging!");
            
        }
        else if (trajectoryQueue.trajectory.Count > 0 && !trajectoryQueue.trajectory[0].dragging && isDragging)
        {
            // Drag end: the head waypoint no longer drags, so the code releases and ends the drag
            // on the same object.
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.endDragHandler);
            isDragging = false;
        }
        else if (isDragging)
        {
            
            // While a drag is active and no start or end is detected, a drag event is sent every
            // frame so the tile follows the cursor.
            ExecuteEvents.Execute(draggingObject, GetPointerEventData(true), ExecuteEvents.dragHandler);
        }
    }


    /// <summary>
    /// Every call here passes true, which converts the cursor's world position to screen pixels
    /// through Camera.main, the space that GraphicRaycaster works in.
    /// </summary>
    PointerEventData GetPointerEventData(bool screenPosition=false)
    {
        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        if (screenPosition)
        {
            pointerData.position = Camera.main.WorldToScreenPoint(cursor.transform.position);
        }
        else
        {
            pointerData.position = cursor.transform.position;
        }
        return pointerData;
    }
}
