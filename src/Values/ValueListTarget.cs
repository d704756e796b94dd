using System;
using System.Collections.Generic;
using Rentetor;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.PropertyDriver;
using UnityEngine;

namespace Values
{
    /// <summary>
    /// Component that pushes a list to what it targets. The list is handed over with SetItems, or comes from the list
    /// value asset its reference points at, followed while the component is enabled.
    /// </summary>
    public abstract class ValueListTarget<T, TList, TRef> : MonoBehaviour, IListController<T>
        where TList : ListValue<T>
        where TRef : ValueReference<List<T>, TList>
    {
        [SerializeField] protected TRef _valueRef;

        private Action _onValueChanged;

        /// <summary>Whether the target is also updated outside play mode.</summary>
        protected virtual bool ExecuteInEditor => true;

        private Action OnValueChangedAction => _onValueChanged ??= OnValueChanged;

        public void SetItems(List<T> items)
        {
            UpdateTarget(items);
        }

        public void ClearItems()
        {
            using (PoolableList<T>.Pool(out var empty))
            {
                UpdateTarget(empty);
            }
        }

        /// <summary>Adds the properties this component writes on others, so they are not saved with the scene.</summary>
        public virtual void FillDrivenProperty(HashSet<SDrivenProperty> tracked)
        {
        }

        protected abstract void UpdateTarget(List<T> value);

        private void OnEnable()
        {
            _valueRef?.Variable.Listen(this, OnValueChangedAction, true);
            OnValueChanged();
        }

        private void OnDisable()
        {
            _valueRef?.Variable.Listen(this, OnValueChangedAction, false);
        }

        private void OnValueChanged()
        {
            if (_valueRef?.Variable == null || (!Application.isPlaying && !ExecuteInEditor))
            {
                return;
            }
            UpdateTarget(_valueRef.Variable.GetValue);
        }
    }
}
