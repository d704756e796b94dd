// Stand-in for UnityEngine.ScriptableObject: a data asset; Awake and OnEnable run when it is created.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            EngineLoop.Register(instance);
            EngineLoop.Awake(instance);
            return instance;
        }
    }
}
