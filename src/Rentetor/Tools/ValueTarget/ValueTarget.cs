using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Component that keeps the last value given to it and pushes it to what it targets (objects to show, a text,
    /// an image...).
    /// </summary>
    public abstract class ValueTarget<T> : MonoBehaviour
    {
        [SerializeField] private T _value;

        public T GetValue() => _value;

        public void SetValue(T value)
        {
            _value = value;
            UpdateTarget(value);
        }

        protected abstract void UpdateTarget(T value);
    }
}
