// Stand-in for UnityEngine.PolygonCollider2D: a 2D collider made of closed paths in local space. A point is inside when
// it is inside an odd number of paths, so a path inside another makes a hole.
using System.Collections.Generic;

namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] private List<Vector2[]> m_Paths = new List<Vector2[]>();

        /// <summary>The number of paths; raising it adds empty paths, lowering it drops the last ones.</summary>
        public int pathCount
        {
            get => m_Paths.Count;
            set
            {
                while (m_Paths.Count < value)
                {
                    m_Paths.Add(new Vector2[0]);
                }
                if (m_Paths.Count > value)
                {
                    m_Paths.RemoveRange(value, m_Paths.Count - value);
                }
            }
        }

        public void SetPath(int index, List<Vector2> points) => m_Paths[index] = points.ToArray();

        internal override bool ContainsLocal(Vector2 localPoint)
        {
            var inside = false;
            foreach (var path in m_Paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    var a = path[i];
                    var b = path[j];
                    if ((a.y > localPoint.y) != (b.y > localPoint.y)
                        && localPoint.x < (b.x - a.x) * (localPoint.y - a.y) / (b.y - a.y) + a.x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }
    }
}
