using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor
{
    /// <summary>
    /// Component lookups and instantiation helpers for scripts.
    /// </summary>
    public static class MonoBehaviourExtensions
    {
        /// <summary>The component of type T on the game object, added first when it has none.</summary>
        public static T AddMissingComponent<T>(this GameObject gameObject) where T : Component =>
            gameObject.TryGetComponent(out T component) ? component : gameObject.AddComponent<T>();

        /// <summary>Whether the game object is the ancestor or lies anywhere below it.</summary>
        public static bool IsDescendantOf(this GameObject gameObject, GameObject ancestor)
        {
            for (var current = gameObject.transform; current != null; current = current.parent)
            {
                if (current.gameObject == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The first T on the component's game object or its parents (inactive ones only when asked).</summary>
        public static bool TryGetComponentInParent<T>(this Component component, bool includeInactive, out T result)
        {
            var found = component.GetComponentsInParent<T>(includeInactive);
            result = found.Length > 0 ? found[0] : default;
            return found.Length > 0;
        }

        /// <summary>A pooled list of the T below the component's game object, itself included.</summary>
        public static PoolableList<T> PoolComponentsInChildren<T>(this Component component, bool includeInactive, out List<T> components)
        {
            var pooled = PoolableList<T>.Pool(out components);
            component.GetComponentsInChildren(includeInactive, components);
            return pooled;
        }

        /// <summary>An instance of the prefab under the parent (the editor keeps its link to the prefab).</summary>
        public static T InstantiateAsPrefab<T>(this Object context, T prefab, Transform parent = null) where T : Object =>
            Object.Instantiate(prefab, parent);

        /// <summary>An instance of the prefab; only while the game plays, so never outside play in the editor.</summary>
        public static T InstantiatePlaymodeOnly<T>(this Object context, T prefab) where T : Object =>
            Application.isPlaying ? Object.Instantiate(prefab) : null;
    }
}
