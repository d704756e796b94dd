using System;
using Rentetor;
using Rentetor.Tools;
using UnityEngine;

namespace Values
{
    /// <summary>
    /// Asset holding one shared value. Listeners registered with an owner are told when the value changes; a
    /// listener whose owner has been destroyed is dropped.
    /// </summary>
    public class Value<T> : RentetorScriptableObject
    {
        [SerializeField] protected T _value;

        private readonly OwnedCallbackList _listeners = new OwnedCallbackList();

        public virtual T GetValue => _value;

        public virtual void Set(T value)
        {
            _value = value;
            CallOnValueChanged();
        }

        /// <summary>Adds (toggle true) or removes (toggle false) a listener of the changes of this value.</summary>
        public void Register(object owner, Action callback, bool toggle)
        {
            _listeners.Register(owner, callback, toggle);
        }

        /// <summary>Tells the listeners that the value changed, also after a change made inside it.</summary>
        public void CallOnValueChanged()
        {
            _listeners.Invoke();
        }

        public static implicit operator T(Value<T> value) => value.GetValue;
    }
}
