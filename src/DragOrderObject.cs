using UnityEngine;
using UnityEngine.EventSystems;

public class DragOrderObject: MonoBehaviour, IPointerEnterHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    private ListController listController;
    private GameObject overlayCopy;
	
    DragOrderContainer container = null;

    void Start()
    {
        listController = GetComponentInParent<ListController>();
        container = GetComponentInParent<DragOrderContainer>();
    }

    #region CodingJuice

    public void OnBeginDrag(PointerEventData eventData)
    {
        //When we start dragging set this as the object being dragged
        container.objectBeingDragged = gameObject;
    }

    public void OnDrag(PointerEventData data)
    {
        //while we were dragging move the object up and down
        transform.position = new Vector3(transform.position.x, data.position.y, transform.position.z);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        //once we stop dragging make sure to set the object being dragged to null if this object was the last one dragged.
        if (container.objectBeingDragged == gameObject)
            container.objectBeingDragged = null; 
    }
    
    #endregion

    //this function is called when the mouse pointer enters this object's bounds
    public void OnPointerEnter(PointerEventData eventData)
    {
    }
}
