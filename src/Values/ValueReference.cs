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

        /// <summary>The value asset, null when the field holds a constant (which never changes).</summary>
        public TValue Variable => _variable;

        /// <summary>
        /// A field the engine never filled reads as the default constant, as the engine's own serializer would have
        /// created it.
        /// </summary>
        public static implicit operator T(ValueReference<T, TValue> reference) => reference != null ? reference.GetValue : default;
    }
}
