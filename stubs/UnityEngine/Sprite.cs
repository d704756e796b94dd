// Stand-in for UnityEngine.Sprite: an image asset, a rectangle of a texture placed around a pivot. It carries no pixels;
// it holds its size (for its bounds) and its physics shapes (the outlines a PolygonCollider2D can take), which the host
// gives through OverridePhysicsShape.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;
        [SerializeField] private float m_PixelsPerUnit = 100f;
        [SerializeField] private List<Vector2[]> m_PhysicsShapes = new List<Vector2[]>();

        /// <summary>
        /// A sprite of the rect of texture (in pixels), placed around pivot (as fractions of the rect), with
        /// pixelsPerUnit pixels to a world unit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { m_Rect = rect, m_Pivot = Vector2.Scale(pivot, rect.size), m_PixelsPerUnit = pixelsPerUnit };

        /// <summary>The box the sprite covers in its own units, around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = m_Rect.size / m_PixelsPerUnit;
                var center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public int GetPhysicsShapeCount() => m_PhysicsShapes.Count;

        /// <summary>Fills physicsShape with the points of shape shapeIdx and returns how many there are.</summary>
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            if (shapeIdx < 0 || shapeIdx >= m_PhysicsShapes.Count)
            {
                throw new IndexOutOfRangeException($"Index ({shapeIdx}) is out of bounds (0-{m_PhysicsShapes.Count - 1}).");
            }
            physicsShape.Clear();
            physicsShape.AddRange(m_PhysicsShapes[shapeIdx]);
            return physicsShape.Count;
        }
    }
}
