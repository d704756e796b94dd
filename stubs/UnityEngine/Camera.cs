// Stand-in for UnityEngine.Camera: an orthographic camera over the whole screen (Screen.width x Screen.height pixels).
// It renders nothing, but its conversions between world, screen and viewport points are the engine's orthographic
// maths: the camera looks along its transform's forward, and orthographicSize is half the view's height in world units.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_NearClipPlane = 0.3f;

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main =>
            FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public float orthographicSize
        {
            get => m_OrthographicSize;
            set => m_OrthographicSize = value;
        }

        /// <summary>The view's width in pixels (the screen's, as there is no dynamic resolution).</summary>
        public int scaledPixelWidth => Screen.width;

        public int scaledPixelHeight => Screen.height;

        private float Aspect => Screen.height == 0 ? 1f : Screen.width / (float)Screen.height;

        /// <summary>x and y in pixels from the bottom-left of the screen; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * scaledPixelWidth, viewport.y * scaledPixelHeight, viewport.z);
        }

        /// <summary>x and y from 0 to 1 across the view, from its bottom-left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(
                local.x / (2f * m_OrthographicSize * Aspect) + 0.5f,
                local.y / (2f * m_OrthographicSize) + 0.5f,
                local.z);
        }

        /// <summary>The world point under the screen point, position.z world units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var local = new Vector3(
                (position.x / scaledPixelWidth - 0.5f) * 2f * m_OrthographicSize * Aspect,
                (position.y / scaledPixelHeight - 0.5f) * 2f * m_OrthographicSize,
                position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>The ray from the near plane under the screen point, along the camera's forward.</summary>
        public Ray ScreenPointToRay(Vector3 pos) =>
            new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, m_NearClipPlane)), transform.forward);
    }
}
