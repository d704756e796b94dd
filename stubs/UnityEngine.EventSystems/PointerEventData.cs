// Stand-in for UnityEngine.EventSystems.PointerEventData: what a pointer event tells its handlers: where the pointer is,
// what the event system found on top under it, the objects it is over and the object it pressed.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public PointerEventData()
        {
        }

        public PointerEventData(EventSystem eventSystem)
        {
        }

        /// <summary>The pointer's position in screen pixels.</summary>
        public Vector2 position { get; set; }

        /// <summary>What lies on top under the pointer, from the last raycast.</summary>
        public RaycastResult pointerCurrentRaycast { get; set; }

        /// <summary>The object the pointer entered last (the one on top under it).</summary>
        public GameObject pointerEnter { get; set; }

        /// <summary>The object that took the pointer's press, until its release.</summary>
        public GameObject pointerPress { get; set; }

        /// <summary>The objects the pointer is over: the entered one and its parents that got the enter event.</summary>
        public List<GameObject> hovered = new List<GameObject>();
    }
}
