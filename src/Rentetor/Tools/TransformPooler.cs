using System;

namespace Rentetor.Tools
{
    /// <summary>
    /// A pooler of plain pooled transforms (separators and other bare layout elements).
    /// </summary>
    [Serializable]
    public class TransformPooler : BehaviourPooler<PoolableTransform>
    {
        public TransformPooler() : base(0)
        {
        }
    }
}
