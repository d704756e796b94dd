using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// A pool of elements owned by one user. Get hands out a free element (creating one when none is left), Free
    /// takes it back; the pooler keeps the list of the elements in use. IPoolable elements are prepared when handed
    /// out and reset when taken back.
    /// </summary>
    [Serializable]
    public abstract class Pooler<T> where T : class
    {
        [NonSerialized] private List<T> _used;
        [NonSerialized] private Stack<T> _free;
        [SerializeField] private int _initialCount;

        protected Pooler(int initialCount)
        {
            _initialCount = initialCount;
        }

        private List<T> Used => _used ??= new List<T>();

        private Stack<T> FreeElements
        {
            get
            {
                if (_free == null)
                {
                    // The first use creates the initial elements, once whatever the subclass creates from is set up.
                    _free = new Stack<T>();
                    for (var i = 0; i < _initialCount; i++)
                    {
                        var element = Create();
                        OnFree(element);
                        _free.Push(element);
                    }
                }
                return _free;
            }
        }

        public int UsedCount => Used.Count;

        public T GetUsed(int index) => Used[index];

        public T Get()
        {
            var free = FreeElements;
            var element = free.Count > 0 ? free.Pop() : Create();
            Used.Add(element);
            OnGet(element);
            (element as IPoolable)?.Prepare();
            return element;
        }

        /// <summary>Takes back an element of this pooler; an element it did not hand out is ignored.</summary>
        public void Free(T element)
        {
            if (!Used.Remove(element))
            {
                return;
            }
            (element as IPoolable)?.ResetElement();
            OnFree(element);
            FreeElements.Push(element);
        }

        public void FreeAll()
        {
            for (var i = Used.Count - 1; i >= 0; i--)
            {
                Free(Used[i]);
            }
        }

        /// <summary>
        /// Makes the list hold exactly count elements: frees the surplus from its end, or appends newly handed-out
        /// elements.
        /// </summary>
        public void FreeOrGetCount(List<T> list, int count)
        {
            while (list.Count > count)
            {
                var last = list.Count - 1;
                Free(list[last]);
                list.RemoveAt(last);
            }
            while (list.Count < count)
            {
                list.Add(Get());
            }
        }

        /// <summary>Takes back every element in use and destroys all the elements the pooler holds.</summary>
        public void Clear()
        {
            FreeAll();
            if (_free == null)
            {
                return;
            }
            while (_free.Count > 0)
            {
                Destroy(_free.Pop());
            }
        }

        protected abstract T Create();

        protected virtual void OnGet(T element)
        {
        }

        protected virtual void OnFree(T element)
        {
        }

        protected virtual void Destroy(T element)
        {
        }
    }
}
