// Stand-in for Localization's persistent variables (UnityEngine.Localization.SmartFormat.PersistentVariables):
// Variable<T> holds a value and raises ValueChanged when it changes; IntVariable and StringVariable are its kinds.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    [Serializable]
    public class Variable<T> : IVariableValueChanged
    {
        [SerializeField] private T m_Value;

        public event Action<IVariable> ValueChanged;

        /// <summary>Setting a different value raises ValueChanged, so the strings that use the variable refresh.</summary>
        public T Value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    return;
                }
                m_Value = value;
                SendValueChangedEvent();
            }
        }

        public object GetSourceValue(ISelectorInfo selector) => Value;

        protected void SendValueChangedEvent()
        {
            ValueChanged?.Invoke(this);
        }

        public override string ToString() => Value?.ToString();
    }

    [Serializable]
    public class IntVariable : Variable<int>
    {
    }

    [Serializable]
    public class StringVariable : Variable<string>
    {
    }
}
