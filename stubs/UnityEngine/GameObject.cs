// Stand-in for UnityEngine.GameObject: a named holder of components with a Transform, an active state and a layer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        /// <summary>Set while Instantiate builds a clone: no message is sent until the clone is whole.</summary>
        internal bool Suspended { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            EngineLoop.Register(this);
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            AttachComponent((Component)Activator.CreateInstance(transformType, true));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; private set; }

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag is a plain string comparison; Unity
        /// throws when a tag that is not defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            EngineLoop.RefreshActiveState(this);
        }

        internal void SetActiveRaw(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Only the first type named by each RequireComponent (m_Type0) is added here; Unity's
            // RequireComponent can name up to three types and adds them all.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) is null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillDefaults(component, 0);
            AttachComponent(component);
            if (!Suspended)
            {
                EngineLoop.RefreshComponent(component);
            }
            return component;
        }

        internal void AttachComponent(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            if (component is Transform t && transform is null)
            {
                transform = t;
            }
            EngineLoop.Register(component);
        }

        public T GetComponent<T>() => Components.Where(c => !c.Destroyed).OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component is not null;
        }

        public T[] GetComponents<T>() => Components.Where(c => !c.Destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(this, includeInactive, results);
        }

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            results.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children)
            {
                Collect(child.gameObject, includeInactive, results);
            }
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var results = new List<T>();
            for (var t = transform; t is not null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    results.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return results.ToArray();
        }
    }
}
