// Stand-in for UnityEngine.SpriteRenderer: holds the sprite, tint and flips it would draw.
namespace UnityEngine
{
    /// <summary>
    /// Only stores the sprite, tint and flips and draws nothing, unlike Unity; local bounds are the
    /// sprite's bounds with the centre mirrored on each flipped axis.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipX;
        [SerializeField] private bool m_FlipY;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public bool flipX
        {
            get => m_FlipX;
            set => m_FlipX = value;
        }

        public bool flipY
        {
            get => m_FlipY;
            set => m_FlipY = value;
        }

        internal override Bounds? LocalBounds
        {
            get
            {
                if (m_Sprite == null)
                {
                    return null;
                }
                var box = m_Sprite.bounds;
                box.center = new Vector3(m_FlipX ? -box.center.x : box.center.x, m_FlipY ? -box.center.y : box.center.y, box.center.z);
                return box;
            }
        }
    }
}
