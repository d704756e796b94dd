// Stand-in for UnityEngine.ScriptableObject: a data asset; its serialized fields get the engine's defaults, then Awake and
// OnEnable run when it is created.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(instance, 0);
            instance.name = "";
            EngineLoop.Register(instance);
            EngineLoop.Awake(instance);
            return instance;
        }
    }
}
