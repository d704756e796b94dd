using System;
using Rentetor.Tools.GUI;
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// Persistent variable of a smart string holding an updateable object: the strings that use it refresh each time
    /// the value is set (even to the same object changed in place) and each time the object reports a change.
    /// </summary>
    [Serializable]
    public class UpdateableVariable<T> : IVariableValueChanged where T : class, IUpdateable
    {
        private T _value;
        private Action _onValueUpdated;

        public event Action<IVariable> ValueChanged;

        private Action OnValueUpdatedAction => _onValueUpdated ??= SendValueChangedEvent;

        public T Value
        {
            get => _value;
            set
            {
                _value?.RegisterUpdateCallback(OnValueUpdatedAction, false);
                _value = value;
                _value?.RegisterUpdateCallback(OnValueUpdatedAction, true);
                SendValueChangedEvent();
            }
        }

        public object GetSourceValue(ISelectorInfo selector) => _value;

        private void SendValueChangedEvent()
        {
            ValueChanged?.Invoke(this);
        }
    }
}
