// Stand-in for UnityEngine.UI.RawImage: a UI element showing a texture; it holds the texture and draws nothing.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        /// <summary>Sizes the element to the texture's size in pixels; without a texture nothing changes.</summary>
        public void SetNativeSize()
        {
            if (m_Texture != null && rectTransform != null)
            {
                rectTransform.anchorMax = rectTransform.anchorMin;
                rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
            }
        }
    }
}
