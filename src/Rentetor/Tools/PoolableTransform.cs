using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// A bare game object handed out by a TransformPooler; the pooler's activation is all it needs.
    /// </summary>
    public class PoolableTransform : MonoBehaviour, IPoolable
    {
        public void Prepare()
        {
        }

        public void ResetElement()
        {
        }
    }
}
