using System.Collections.Generic;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Null-safe calls on targets: a missing target is skipped.
    /// </summary>
    public static class ValueTargetExtensions
    {
        public static void SafeSetValue<T>(this ValueTarget<T> target, T value)
        {
            if (target != null)
            {
                target.SetValue(value);
            }
        }

        /// <summary>Sets the value only when it differs from the target's current one.</summary>
        public static void SafeSetValueIfChange<T>(this ValueTarget<T> target, T value)
        {
            if (target != null && !EqualityComparer<T>.Default.Equals(target.GetValue(), value))
            {
                target.SetValue(value);
            }
        }

        public static T SafeGetValue<T>(this ValueTarget<T> target, T defaultValue = default) =>
            target != null ? target.GetValue() : defaultValue;

        public static void SafeToggle(this ValueTarget<bool> target)
        {
            if (target != null)
            {
                target.SetValue(!target.GetValue());
            }
        }
    }
}
