// Stand-in for UnityEngine.RaycastHit2D: one collider met by a 2D physics query.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
        {
            this.collider = collider;
            this.point = point;
            this.distance = distance;
        }

        public Collider2D collider { get; }

        /// <summary>Where the query met the collider, in world space.</summary>
        public Vector2 point { get; }

        /// <summary>How far along the query the collider was met.</summary>
        public float distance { get; }
    }
}
