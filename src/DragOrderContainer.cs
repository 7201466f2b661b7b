using UnityEngine;

/// <summary>
/// Shared by a list's draggable items so only one of them counts as being dragged at a time.
/// </summary>
public class DragOrderContainer : MonoBehaviour
{
    //The container holds the value of what object is currently being dragged at runtime
    public GameObject objectBeingDragged { get; set; }

    void Awake()
    {
        //set the dragged object to null
        objectBeingDragged = null;
    }
}
