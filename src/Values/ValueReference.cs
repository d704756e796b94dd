using System;
using UnityEngine;

namespace Values
{
    /// <summary>
    /// Serialized field that holds either a constant or a shared value asset; the asset wins when one is set.
    /// </summary>
    [Serializable]
    public class ValueReference<T, TValue> where TValue : Value<T>
    {
        [SerializeField] private T _constant;
        [SerializeField] private TValue _variable;

        public ValueReference()
        {
        }

        public ValueReference(T value)
        {
            _constant = value;
        }

        public T GetValue => _variable != null ? _variable.GetValue : _constant;

        public static implicit operator T(ValueReference<T, TValue> reference) => reference.GetValue;
    }
}
