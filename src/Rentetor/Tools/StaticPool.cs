using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// The free elements of one type for StaticPooler, with the count of elements handed out and not given back. An
    /// element freed again while free (a using block that ends after an explicit Free) stays in the pool once.
    /// </summary>
    public sealed class StaticPool
    {
        private readonly Stack<object> _free = new Stack<object>();
        private readonly HashSet<object> _freeSet = new HashSet<object>(ReferenceEqualityComparer.Instance);

        internal StaticPool(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        /// <summary>Elements handed out and not given back yet.</summary>
        public int ActiveCount { get; private set; }

        internal object Get()
        {
            var element = _free.Count > 0 ? _free.Pop() : Activator.CreateInstance(Type, true);
            _freeSet.Remove(element);
            ActiveCount++;
            (element as IPoolable)?.Prepare();
            return element;
        }

        internal void Free(object element)
        {
            if (!_freeSet.Add(element))
            {
                return;
            }

            (element as IPoolable)?.ResetElement();
            ActiveCount--;
            _free.Push(element);
        }
    }
}
