using System;
using System.Collections.Generic;
using Values;

namespace Rentetor
{
    /// <summary>
    /// Null-safe calls on value assets and value fields: a missing one reads as the default and ignores writes and
    /// listeners.
    /// </summary>
    public static class ValueExtensions
    {
        public static T SafeGetValue<T>(this Value<T> value, T defaultValue = default) => value != null ? value.GetValue : defaultValue;

        public static void SafeSet<T>(this Value<T> value, T newValue)
        {
            if (value != null)
            {
                value.Set(newValue);
            }
        }

        /// <summary>Sets the value only when it differs from the current one, so listeners hear only real changes.</summary>
        public static void SafeSetIfValueChanged<T>(this Value<T> value, T newValue)
        {
            if (value != null && !EqualityComparer<T>.Default.Equals(value.GetValue, newValue))
            {
                value.Set(newValue);
            }
        }

        /// <summary>Whether the list asset holds the item; false for a missing asset.</summary>
        public static bool SafeContains<T>(this ListValue<T> list, T item) => list != null && list.GetValue.Contains(item);

        /// <summary>Makes the list asset hold the given items, in their order; listeners hear only a real change.</summary>
        public static void SafeSynchronize<T>(this ListValue<T> list, List<T> items)
        {
            if (list != null)
            {
                list.ReplaceIfNotIdentical(items);
            }
        }

        public static void Listen<T>(this Value<T> value, object owner, Action callback, bool toggle)
        {
            if (value != null)
            {
                value.Register(owner, callback, toggle);
            }
        }

        /// <summary>
        /// Keeps the listener on the value asset the field currently points at: registered remembers the asset listened
        /// to, so a field pointed elsewhere since moves the listener; toggle false removes it.
        /// </summary>
        public static void ListenValueRef<T, TValue>(this ValueReference<T, TValue> reference, object owner, Action callback,
            ref TValue registered, bool toggle) where TValue : Value<T>
        {
            var current = toggle && reference != null ? reference.Variable : null;
            if (registered == current)
            {
                return;
            }
            registered.Listen(owner, callback, false);
            registered = current;
            registered.Listen(owner, callback, true);
        }

        /// <summary>The referenced value, or defaultValue (the type's default unless given) when the field is missing.</summary>
        public static T SafeGetOrDefault<T, TValue>(this ValueReference<T, TValue> reference, T defaultValue = default) where TValue : Value<T> =>
            reference != null ? reference.GetValue : defaultValue;
    }
}
