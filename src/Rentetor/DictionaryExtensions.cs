using System.Collections.Generic;

namespace Rentetor
{
    /// <summary>
    /// Null-tolerant helpers on dictionaries: a null dictionary reads as empty and ignores removals.
    /// </summary>
    public static class DictionaryExtensions
    {
        public static bool IsNullOrEmpty<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) =>
            dictionary == null || dictionary.Count == 0;

        /// <summary>The value of the key, or defaultValue when the dictionary is null or has no such key.</summary>
        public static TValue SafeGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
            TValue defaultValue = default)
        {
            return dictionary != null && key != null && dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>Removes the key if present; a null dictionary or key is ignored.</summary>
        public static bool SafeRemove<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
            dictionary != null && key != null && dictionary.Remove(key);

        /// <summary>Sets the value of the key, adding the key when missing; a null key is ignored.</summary>
        public static void SafeAddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (key != null)
            {
                dictionary[key] = value;
            }
        }

        /// <summary>Adds the amount to the key's count (a missing key counts as 0).</summary>
        public static void AddInt<TKey>(this IDictionary<TKey, int> dictionary, TKey key, int amount)
        {
            dictionary.TryGetValue(key, out var current);
            dictionary[key] = current + amount;
        }
    }
}
