using System;
using System.Collections.Generic;
using UnityEngine;
using Values;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Shows a list with one pooled item per entry, in the list's order, with a pooled separator between two items
    /// when a separator pooler is given. The entries are those of the data source, which is followed while enabled,
    /// or those it was overridden with (OverrideItems copies them; null goes back to the data source).
    /// </summary>
    public abstract class ListUIController<T, TItem> : MonoBehaviour, IListController<T>
        where TItem : Component, IControllerItem<T>
    {
        private readonly List<TItem> _items = new List<TItem>();
        private List<T> _override;
        private Action _onDataSourceChangedCallback;

        protected abstract ListValue<T> DataSource { get; }

        protected abstract Pooler<TItem> Pooler { get; }

        protected virtual Pooler<PoolableTransform> PoolerSeparator => null;

        private Action OnDataSourceChangedCallback => _onDataSourceChangedCallback ??= Refresh;

        /// <summary>Shows these entries instead of the data source's; null shows the data source's again.</summary>
        public void OverrideItems(List<T> items)
        {
            if (items == null)
            {
                _override = null;
            }
            else
            {
                _override ??= new List<T>();
                _override.Clear();
                _override.AddRange(items);
            }
            Refresh();
        }

        public void SetItems(List<T> items)
        {
            OverrideItems(items);
        }

        /// <summary>Shows or hides the list by activating its object.</summary>
        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        private void OnEnable()
        {
            DataSource.Listen(this, OnDataSourceChangedCallback, true);
            Refresh();
        }

        private void OnDisable()
        {
            DataSource.Listen(this, OnDataSourceChangedCallback, false);
        }

        private void Refresh()
        {
            var entries = _override ?? DataSource.SafeGetValue();
            var count = entries?.Count ?? 0;
            var separators = PoolerSeparator;
            separators?.FreeAll();
            Pooler.FreeOrGetCount(_items, count);
            for (var i = 0; i < count; i++)
            {
                if (i > 0 && separators != null)
                {
                    separators.Get().transform.SetAsLastSibling();
                }
                var item = _items[i];
                item.transform.SetAsLastSibling();
                item.SetItem(entries[i]);
            }
        }
    }
}
