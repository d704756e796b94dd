namespace Rentetor.Tools
{
    /// <summary>
    /// A value with an optional override: it reads as the override's value while the override is active, and as
    /// the value it was given otherwise. Assigning a plain value clears the override.
    /// </summary>
    public struct SOverrideValue<T>
    {
        private T _value;
        private SOverride<T> _override;

        public T Value => _override.active ? _override.value : _value;

        public void SetOverride(SOverride<T> value)
        {
            _override = value;
        }

        public static implicit operator SOverrideValue<T>(T value) => new SOverrideValue<T> { _value = value };

        public static implicit operator T(SOverrideValue<T> value) => value.Value;
    }
}
