// Stand-in for UnityEngine.ExposedReference<T>: a reference, stored in an asset, to an object of the scene; it is
// resolved by name through an IExposedPropertyTable, and falls back to its default value.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        [SerializeField] public PropertyName exposedName;
        [SerializeField] public Object defaultValue;

        /// <summary>The object the table holds under exposedName, else defaultValue.</summary>
        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver is not null)
            {
                var value = resolver.GetReferenceValue(exposedName, out var idValid);
                if (idValid)
                {
                    return value as T;
                }
            }
            return defaultValue as T;
        }
    }
}
