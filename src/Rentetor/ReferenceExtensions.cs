using System;
using Rentetor.Tools.References;

namespace Rentetor
{
    /// <summary>
    /// Null-safe calls on references: an unassigned reference reads as empty and ignores writes and listeners.
    /// </summary>
    public static class ReferenceExtensions
    {
        public static T SafeGetObject<T>(this Reference<T> reference) => reference != null ? reference.Object : default;

        public static void SafeSetObject<T>(this Reference<T> reference, T obj = default)
        {
            if (reference != null)
            {
                reference.SetObject(obj);
            }
        }

        /// <summary>Same as SafeSetObject, for callers that treat the reference as a value target.</summary>
        public static void SafeSetValue<T>(this Reference<T> reference, T obj) => reference.SafeSetObject(obj);

        public static void Listen(this Reference reference, object owner, Action callback, bool toggle)
        {
            if (reference != null)
            {
                reference.Register(owner, callback, toggle);
            }
        }
    }
}
