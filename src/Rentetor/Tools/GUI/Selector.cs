using System;
using System.Collections.Generic;
using Rentetor.Tools.References;
using UnityEngine;
using UnityEngine.InputSystem;
using Values;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Shows a list of pickable items, one pooled selector item per entry in the list's order (with a pooled separator
    /// between two items when a separator pooler is given), and writes the picked one into the selected item
    /// reference. The entries are those of the data source, followed while enabled, or those it was given with
    /// SetItems (copied; null goes back to the data source). The n-th item is picked by the n-th input action too.
    /// </summary>
    public abstract class Selector<T, TItem> : MonoBehaviour, ISelector<T>, IListController<T>
        where TItem : SelectorItem<T>
    {
        [SerializeField] protected ListValue<InputAction> _inputActions;

        private readonly List<TItem> _items = new List<TItem>();
        private List<T> _override;
        private Action _onDataSourceChangedCallback;
        private Action _onSelectedChangedCallback;

        protected abstract ListValue<T> DataSource { get; }

        protected abstract Reference<T> SelectedItem { get; }

        protected abstract Pooler<TItem> Pooler { get; }

        protected virtual Pooler<PoolableTransform> PoolerSeparator => null;

        private Action OnDataSourceChangedCallback => _onDataSourceChangedCallback ??= Refresh;
        private Action OnSelectedChangedCallback => _onSelectedChangedCallback ??= RefreshSelected;

        public void SetItems(List<T> items)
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

        /// <summary>Shows or hides the selector.</summary>
        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        void ISelector<T>.Select(T item)
        {
            OnSelected(item);
        }

        /// <summary>Takes the picked item as the selected one.</summary>
        protected virtual void OnSelected(T item)
        {
            SelectedItem.SafeSetObject(item);
        }

        /// <summary>Runs for each item shown, once it holds its entry.</summary>
        protected virtual void AdditionalSetup(SelectorItem<T> selector)
        {
        }

        /// <summary>Runs after the items are spawned (toggle true) and before they are taken back (toggle false).</summary>
        protected virtual void AdditionalSpawns(bool toggle)
        {
        }

        /// <summary>An item from the pool, taken back with the others on the next refresh.</summary>
        protected TItem GetPoolItem()
        {
            var item = Pooler.Get();
            _items.Add(item);
            item.transform.SetAsLastSibling();
            return item;
        }

        private void OnEnable()
        {
            DataSource.Listen(this, OnDataSourceChangedCallback, true);
            SelectedItem.Listen(this, OnSelectedChangedCallback, true);
            Refresh();
        }

        private void OnDisable()
        {
            DataSource.Listen(this, OnDataSourceChangedCallback, false);
            SelectedItem.Listen(this, OnSelectedChangedCallback, false);
        }

        private void Refresh()
        {
            AdditionalSpawns(false);
            foreach (var used in _items)
            {
                used.SetAction(null);
            }
            Pooler.FreeAll();
            _items.Clear();
            var separators = PoolerSeparator;
            separators?.FreeAll();

            var entries = _override ?? DataSource.SafeGetValue();
            var actions = _inputActions.SafeGetValue();
            var count = entries?.Count ?? 0;
            for (var i = 0; i < count; i++)
            {
                if (i > 0 && separators != null)
                {
                    separators.Get().transform.SetAsLastSibling();
                }
                var item = GetPoolItem();
                item.SetAction(actions != null && i < actions.Count ? actions[i] : null);
                item.Setup(this, entries[i]);
                AdditionalSetup(item);
            }
            AdditionalSpawns(true);
            RefreshSelected();
        }

        private void RefreshSelected()
        {
            var selected = SelectedItem.SafeGetObject();
            var hasSelected = SelectedItem != null && SelectedItem.HasValue;
            foreach (var item in _items)
            {
                item.SetSelected(hasSelected && EqualityComparer<T>.Default.Equals(item.Item, selected));
            }
        }
    }
}
