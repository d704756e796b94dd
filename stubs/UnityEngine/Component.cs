// Stand-in for UnityEngine.Component and Behaviour: a part of a GameObject; a Behaviour can be enabled and disabled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject?.transform;

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) =>
            gameObject.GetComponentsInChildren(includeInactive, results);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

        /// <summary>Whether Awake has run (components that are not behaviours count as awake).</summary>
        internal bool Awoken { get; set; }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        /// <summary>Whether OnEnable ran last (and OnDisable is owed).</summary>
        internal bool EnableCalled { get; set; }

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                EngineLoop.SyncEnabled(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && EnableCalled;
    }
}
