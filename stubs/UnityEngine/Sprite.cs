// Stand-in for UnityEngine.Sprite: an image asset. It carries no pixels; it holds its physics shapes (the outlines a
// PolygonCollider2D can take), which the host gives through OverridePhysicsShape.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        [SerializeField] private List<Vector2[]> m_PhysicsShapes = new List<Vector2[]>();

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

        /// <summary>Replaces the sprite's physics shapes, each an outline in the sprite's local units.</summary>
        public void OverridePhysicsShape(IList<Vector2[]> physicsShapes)
        {
            m_PhysicsShapes.Clear();
            foreach (var shape in physicsShapes)
            {
                m_PhysicsShapes.Add((Vector2[])shape.Clone());
            }
        }
    }
}
