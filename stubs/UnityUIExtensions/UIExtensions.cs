// Stand-in for the Unity UI Extensions package: ReorderableList lays its content's children out top to
// bottom and gives each a ReorderableListElement; a drag moves the tile to the slot under the pointer
// on release and raises OnElementDropped. UILineRenderer holds its points.
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class ReorderableList : MonoBehaviour
    {
        [Serializable]
        public struct ReorderableListEventStruct
        {
            public GameObject DroppedObject;
            public int FromIndex;
            public ReorderableList FromList;
            public int ToIndex;
            public ReorderableList ToList;
        }

        [Serializable]
        public class ReorderableListHandler : UnityEvent<ReorderableListEventStruct>
        {
        }

        public RectTransform ContentLayout;
        public bool IsDraggable = true;
        public float spacing = 40f;
        public ReorderableListHandler OnElementDropped = new ReorderableListHandler();

        void LateUpdate()
        {
            Layout();
        }

        /// <summary>
        /// Places each child of the content in its slot, top to bottom, and gives it an element.
        /// </summary>
        internal void Layout()
        {
            int slot = 0;
            foreach (Transform child in ContentLayout.children.ToList())
            {
                if (child.destroyed)
                {
                    continue;
                }
                if (child.GetComponent<ReorderableListElement>() == null)
                {
                    child.gameObject.AddComponent<ReorderableListElement>();
                }
                child.localPosition = new Vector3(0, -slot * spacing, 0);
                slot++;
            }
        }

        /// <summary>
        /// The slot a tile dropped at this height goes to.
        /// </summary>
        internal int SlotAt(float y)
        {
            int slot = 0;
            foreach (Transform child in ContentLayout.children)
            {
                if (!child.destroyed && child.position.y > y)
                {
                    slot++;
                }
            }
            return slot;
        }
    }

    public class ReorderableListElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        ReorderableList list;
        bool dragging;
        int fromIndex;

        public void OnBeginDrag(PointerEventData eventData)
        {
            list = GetComponentInParent<ReorderableList>();
            if (list == null || !list.IsDraggable)
            {
                return;
            }
            dragging = true;
            fromIndex = transform.GetSiblingIndex();
            transform.SetParent(list.transform, true);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                transform.position = new Vector3(transform.position.x, eventData.position.y, 0);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging)
            {
                return;
            }
            dragging = false;
            int toIndex = list.SlotAt(eventData.position.y);
            transform.SetParent(list.ContentLayout, true);
            transform.SetSiblingIndex(toIndex);
            list.Layout();
            list.OnElementDropped.Invoke(new ReorderableList.ReorderableListEventStruct
            {
                DroppedObject = gameObject,
                FromIndex = fromIndex,
                FromList = list,
                ToIndex = toIndex,
                ToList = list
            });
        }

        /// <summary>
        /// Ends a drag in progress with the tile back in its slot.
        /// </summary>
        public void MaybeCancelDrag()
        {
            if (!dragging)
            {
                return;
            }
            dragging = false;
            transform.SetParent(list.ContentLayout, true);
            transform.SetSiblingIndex(fromIndex);
            list.Layout();
        }
    }

    public class UILineRenderer : Graphic
    {
        public Vector2[] Points = new Vector2[0];
    }
}
