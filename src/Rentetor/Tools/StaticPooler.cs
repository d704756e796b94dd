using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// Process-wide pools of plain objects, one per concrete type. An element goes back to the pool of its own
    /// runtime type, whichever static type it is freed through.
    /// </summary>
    public static class StaticPooler
    {
        private static readonly Dictionary<Type, StaticPool> Pools = new Dictionary<Type, StaticPool>();

        internal static StaticPool GetPool(Type type)
        {
            if (!Pools.TryGetValue(type, out var pool))
            {
                pool = new StaticPool(type);
                Pools.Add(type, pool);
            }
            return pool;
        }

        /// <summary>Resets the element (IPoolable.ResetElement) and keeps it for a later Get; null is ignored.</summary>
        public static void Free(object element)
        {
            if (element != null)
            {
                GetPool(element.GetType()).Free(element);
            }
        }
    }
}
