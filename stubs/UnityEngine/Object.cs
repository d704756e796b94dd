// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares equal to null through
// ==, != and the bool conversion (not through ?. and ??, as in the engine). Destroy takes effect at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;
        private readonly int _instanceId = ++_nextInstanceId;
        private string _name;

        internal bool Destroyed { get; set; }

        public string name
        {
            get => this is Component component && component.gameObject is not null ? component.gameObject.name : _name;
            set
            {
                if (this is Component component && component.gameObject is not null)
                {
                    component.gameObject.name = value;
                }
                else
                {
                    _name = value;
                }
            }
        }

        public int GetInstanceID() => _instanceId;

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj.Destroyed)
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, Time.time + t);
        }

        /// <summary>
        /// Unity moves the target's root object into its DontDestroyOnLoad scene; this stub leaves
        /// the object where it is.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // There is only one scene: nothing is unloaded.
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) =>
            EngineLoop.LiveObjects
                .Where(o => type.IsInstanceOfType(o) && !o.Destroyed)
                .Where(o => o is not Component c || c.gameObject.activeInHierarchy)
                .ToArray();

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);

        private static bool IsNull(Object o) => o is null || o.Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            var xNull = IsNull(x);
            var yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && Destroyed;

        public override int GetHashCode() => _instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";
    }
}
