// Stand-in for UnityEngine.EventSystems.RaycastResult: what a raycaster found under a screen point (an object, where in
// the world, how far, how it is drawn) and which raycaster found it.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        /// <summary>The raycaster that found the object.</summary>
        public BaseRaycaster module;

        /// <summary>How far along the ray the object was met.</summary>
        public float distance;

        /// <summary>The order in which the raycasters found the results, the last tie-break between them.</summary>
        public int index;

        /// <summary>The sorting layer and order of the renderer on the object (0 without one).</summary>
        public int sortingLayer;

        public int sortingOrder;

        public Vector3 worldPosition;

        /// <summary>Whether the result names an object.</summary>
        public bool isValid => gameObject != null;
    }
}
