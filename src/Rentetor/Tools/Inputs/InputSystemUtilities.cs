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

        /// <summary>
        /// Whether the game window has the focus, so that pointer input is meant for it. The engine
        /// stand-in has no window that could lose it.
        /// </summary>
        public static bool IsApplicationFocused()
        {
            return Application.isPlaying;
        }

        /// <summary>
        /// Whether the pointer is over a UI element, which then takes the pointer's input. The UI
        /// stand-ins take no pointer raycasts, so the pointer is never over one.
        /// </summary>
        public static bool IsPointerOnUI()
        {
            return false;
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
