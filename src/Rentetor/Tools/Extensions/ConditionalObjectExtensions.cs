using System;
using System.Collections;
using System.Reflection;

namespace Rentetor.Tools.Extensions
{
    public static class ConditionalObjectExtensions
    {
        /// <summary>The object's name, or "null" for a missing (null or destroyed) object.</summary>
        public static string GetName(this UnityEngine.Object obj) => obj != null ? obj.name : "null";

        /// <summary>
        /// A deep copy of plain data: fields are copied one by one, lists, arrays and nested plain objects are copied
        /// in turn; strings and engine objects are shared, as they are not owned by the data.
        /// </summary>
        public static T Clone<T>(this T value) => (T)CloneValue(value);

        private static object CloneValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || value is UnityEngine.Object)
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CloneValue(array.GetValue(i)), i);
                }
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list)
                {
                    copy.Add(CloneValue(item));
                }
                return copy;
            }
            var clone = type.IsValueType ? value : Activator.CreateInstance(type, true);
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(clone, CloneValue(field.GetValue(value)));
                }
            }
            return clone;
        }
    }
}
