using System;

namespace Rentetor
{
    public static class ArrayExtensions
    {
        public static bool Contains<T>(this T[] array, T item) => Array.IndexOf(array, item) >= 0;

        /// <summary>The index of the first element equal to the item, or -1.</summary>
        public static int IndexOf<T>(this T[] array, T item) => Array.IndexOf(array, item);

        /// <summary>A new array with the item appended; the array itself is left as it is.</summary>
        public static T[] Add<T>(this T[] array, T item)
        {
            var result = new T[array.Length + 1];
            Array.Copy(array, result, array.Length);
            result[array.Length] = item;
            return result;
        }
    }
}
