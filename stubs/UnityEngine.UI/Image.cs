// Stand-in for UnityEngine.UI.Image: a UI element showing a sprite; it holds the sprite and draws nothing.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }
    }
}
