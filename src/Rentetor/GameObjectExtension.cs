using UnityEngine;

namespace Rentetor
{
    /// <summary>
    /// Null checks and null-safe calls that follow the engine's rule: a destroyed engine object counts as null (the
    /// engine's == operator), which <c>is null</c>, <c>?.</c> and <c>??</c> do not see.
    /// </summary>
    public static class GameObjectExtension
    {
        public static bool IsNull(this object obj) => obj == null || obj is Object unityObject && unityObject == null;

        public static bool IsNotNull(this object obj) => !obj.IsNull();

        public static bool SafeIsUnityNull(this object obj) => obj.IsNull();

        /// <summary>The object, or a real null when it was destroyed, so that <c>?.</c> and <c>??</c> can follow.</summary>
        public static T Safe<T>(this T obj) where T : Object => obj == null ? null : obj;

        /// <summary>Points at the object: the editor highlights it; here the console names it, with it as context.</summary>
        public static void Ping(this Object obj) => Debug.Log($"Ping {obj.name}", obj);

        /// <summary>Marks the asset as changed so that the editor saves it; outside the editor there is nothing to save.</summary>
        public static void RentetorSetDirty(this Object obj, bool forceSave = false)
        {
        }

        public static void SafeDestroy(this Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }

        /// <summary>Destroys the component's whole game object; a missing (null or destroyed) component is ignored, as when
        /// the flow clears a boss slot that holds none.</summary>
        public static void DestroyGO(this Component component) => component.SafeDestroyGO();

        public static void SafeDestroyGO(this Component component)
        {
            if (component != null)
            {
                Object.Destroy(component.gameObject);
            }
        }

        public static void SafeSetActive(this GameObject gameObject, bool active)
        {
            if (gameObject != null)
            {
                gameObject.SetActive(active);
            }
        }

        public static void SafeSetGameobjectActive(this GameObject gameObject, bool active) => gameObject.SafeSetActive(active);

        public static void SafeSetGameobjectActive(this Component component, bool active)
        {
            if (component != null)
            {
                component.gameObject.SetActive(active);
            }
        }

        public static void SafeSetEnabled(this Behaviour behaviour, bool enabled)
        {
            if (behaviour != null)
            {
                behaviour.enabled = enabled;
            }
        }

        public static void SafeSetEnabled(this Renderer renderer, bool enabled)
        {
            if (renderer != null)
            {
                renderer.enabled = enabled;
            }
        }
    }
}
