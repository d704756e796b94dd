// Stand-in for UnityEngine.Collider2D: the base of the 2D colliders that Physics2D queries. A collider lies in the
// plane z = its transform's z.
namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        /// <summary>Whether the world point (x, y) lies inside the collider.</summary>
        public bool OverlapPoint(Vector2 point) =>
            ContainsLocal(transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z)));

        /// <summary>Whether the point, in the collider's local space, lies inside its shape.</summary>
        internal abstract bool ContainsLocal(Vector2 localPoint);
    }
}
