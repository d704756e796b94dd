// Stand-in for UnityEngine.EventSystems.RaycastResult: what the pointer points at (an object, and where in the world).
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        public Vector3 worldPosition;

        /// <summary>Whether the result names an object.</summary>
        public bool isValid => gameObject != null;
    }
}
