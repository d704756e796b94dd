using System.Collections.Generic;
using System.Linq;
using Rentetor.Tools.GUI;

namespace Values
{
    /// <summary>
    /// Asset holding a shared list. The asset keeps its own list: Set (and SetItems, as a list controller) copies the
    /// given items into it, and every change made through the asset notifies the listeners.
    /// </summary>
    public class ListValue<T> : Value<List<T>>, IListController<T>
    {
        public ListValue()
        {
            _value = new List<T>();
        }

        /// <summary>Replaces the items by the given ones (none for null); the list may be the asset's own.</summary>
        public override void Set(List<T> value)
        {
            if (!ReferenceEquals(value, _value))
            {
                _value.Clear();
                if (value != null)
                {
                    _value.AddRange(value);
                }
            }
            CallOnValueChanged();
        }

        public void SetItems(List<T> items) => Set(items);

        /// <summary>Replaces the items only when they differ from the given ones (in content or order).</summary>
        public void ReplaceIfNotIdentical(List<T> value)
        {
            if (value == null ? _value.Count > 0 : !_value.SequenceEqual(value))
            {
                Set(value);
            }
        }

        public void Add(T item)
        {
            _value.Add(item);
            CallOnValueChanged();
        }

        public void AddRange(IEnumerable<T> items)
        {
            _value.AddRange(items);
            CallOnValueChanged();
        }

        /// <summary>Adds the items that are neither null nor already in the list.</summary>
        public void AddRangeNotNullNoDuplicate(IEnumerable<T> items)
        {
            var added = false;
            foreach (var item in items)
            {
                if (item != null && !_value.Contains(item))
                {
                    _value.Add(item);
                    added = true;
                }
            }
            if (added)
            {
                CallOnValueChanged();
            }
        }

        public bool Remove(T item)
        {
            var removed = _value.Remove(item);
            if (removed)
            {
                CallOnValueChanged();
            }
            return removed;
        }

        public void Clear()
        {
            _value.Clear();
            CallOnValueChanged();
        }

        public bool Contains(T item) => _value.Contains(item);
    }
}
