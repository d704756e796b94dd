// Stand-in for UnityEngine.RectTransform: the transform of a UI element, a rectangle placed by anchors in its parent
// rectangle. The engine's layout maths are real: the anchors are fractions of the parent's rect, anchoredPosition is
// the pivot's offset from the anchor reference point, and localPosition follows from them; changing the anchors, the
// pivot or the size keeps anchoredPosition, as in the engine. A parent that is not a RectTransform counts as an empty
// rect at its origin. Nothing is laid out by layout groups or drawn.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set
            {
                var kept = anchoredPosition3D;
                m_AnchorMin = value;
                anchoredPosition3D = kept;
            }
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set
            {
                var kept = anchoredPosition3D;
                m_AnchorMax = value;
                anchoredPosition3D = kept;
            }
        }

        /// <summary>The rect's size minus the size of the anchors' span in the parent.</summary>
        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        /// <summary>The point, as fractions of the rect, that the rect is placed and rotated by.</summary>
        public Vector2 pivot
        {
            get => m_Pivot;
            set
            {
                var kept = anchoredPosition3D;
                m_Pivot = value;
                anchoredPosition3D = kept;
            }
        }

        /// <summary>The pivot's position relative to the anchor reference point.</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                var reference = AnchorReference;
                return new Vector2(localPosition.x - reference.x, localPosition.y - reference.y);
            }
            set
            {
                var reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                var position = anchoredPosition;
                return new Vector3(position.x, position.y, localPosition.z);
            }
            set
            {
                var reference = AnchorReference;
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, value.z);
            }
        }

        /// <summary>The offset of the rect's lower-left corner from the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        /// <summary>The offset of the rect's upper-right corner from the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        /// <summary>The rectangle in local space: its pivot is at the local origin.</summary>
        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-Vector2.Scale(m_Pivot, size), size);
            }
        }

        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : Rect.zero;

        /// <summary>The point, in the parent's local space, that anchoredPosition is measured from.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                var parentRect = ParentRect;
                var anchor = m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot);
                return parentRect.position + Vector2.Scale(anchor, parentRect.size);
            }
        }
    }
}
