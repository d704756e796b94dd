using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Rentetor.Tools.Inputs
{
    /// <summary>
    /// What the pointer points at, for the components that pick cells and pan the camera with it.
    /// </summary>
    public static class InputSystemUtilities
    {
        private static readonly RaycastHit2D[] Hits = new RaycastHit2D[16];
        private static readonly List<RaycastResult> EventSystemHits = new List<RaycastResult>();

        /// <summary>
        /// Whether the game window has the focus, so that pointer input is meant for it.
        /// </summary>
        public static bool IsApplicationFocused()
        {
            return Application.isFocused;
        }

        /// <summary>
        /// Whether the pointer is over a UI element, which then takes the pointer's input: the
        /// object the event system finds on top under the pointer is on the UI layer.
        /// </summary>
        public static bool IsPointerOnUI()
        {
            EventSystem eventSystem = EventSystem.current;
            Pointer pointer = Pointer.current;
            if (eventSystem == null || pointer == null)
            {
                return false;
            }
            var eventData = new PointerEventData(eventSystem) { position = pointer.position.ReadValue() };
            eventSystem.RaycastAll(eventData, EventSystemHits);
            bool onUI = EventSystemHits.Count > 0 && EventSystemHits[0].gameObject.layer == LayerMask.NameToLayer("UI");
            EventSystemHits.Clear();
            return onUI;
        }

        /// <summary>
        /// What the pointer points at in the world: the nearest 2D collider under it, seen through
        /// the main camera, and where the pointer's ray meets it. Returns false over nothing.
        /// </summary>
        public static bool TryGetLastPointerRaycastResult(ref RaycastResult result)
        {
            Camera camera = CameraUtility.main;
            Pointer pointer = Pointer.current;
            if (camera == null || pointer == null)
            {
                return false;
            }
            Ray ray = camera.ScreenPointToRay(pointer.position.ReadValue());
            if (Physics2D.GetRayIntersectionNonAlloc(ray, Hits) == 0)
            {
                return false;
            }
            result.gameObject = Hits[0].collider.gameObject;
            result.worldPosition = ray.GetPoint(Hits[0].distance);
            return true;
        }
    }
}
