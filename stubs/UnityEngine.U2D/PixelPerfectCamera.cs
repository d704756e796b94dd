// Stand-in for UnityEngine.U2D.PixelPerfectCamera: keeps the Camera on its object pixel-perfect. As in the package
// (without cropping or upscaling), the screen is zoomed by the largest whole factor at which the reference resolution
// fits it, and the camera's orthographicSize becomes Screen.height / (2 * zoom * assetsPPU); it is set again whenever
// assetsPPU changes and after each frame's updates.
namespace UnityEngine.U2D
{
    public class PixelPerfectCamera : MonoBehaviour
    {
        [SerializeField] private int m_AssetsPPU = 100;
        [SerializeField] private int m_RefResolutionX = 320;
        [SerializeField] private int m_RefResolutionY = 180;

        /// <summary>How many pixels of the art make one world unit.</summary>
        public int assetsPPU
        {
            get => m_AssetsPPU;
            set
            {
                m_AssetsPPU = value;
                Apply();
            }
        }

        private void OnEnable() => Apply();

        private void LateUpdate() => Apply();

        private void Apply()
        {
            var camera = GetComponent<Camera>();
            if (camera is null || m_AssetsPPU <= 0)
            {
                return;
            }
            var zoom = Mathf.Max(1, Mathf.Min(Screen.height / m_RefResolutionY, Screen.width / m_RefResolutionX));
            camera.orthographicSize = Screen.height / (2f * zoom * m_AssetsPPU);
        }
    }
}
