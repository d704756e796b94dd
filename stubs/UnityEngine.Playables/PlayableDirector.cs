// Stand-in for UnityEngine.Playables.PlayableDirector: the component that plays a timeline. It holds the bindings of
// the timeline's tracks to scene objects and the scene objects its exposed references name; it plays nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        [SerializeField] private List<Binding> m_SceneBindings = new List<Binding>();
        [SerializeField] private List<Reference> m_ExposedReferences = new List<Reference>();

        /// <summary>The object bound to key (a track), or null.</summary>
        public Object GetGenericBinding(Object key) => m_SceneBindings.Find(b => b.key == key)?.value;

        public void SetReferenceValue(PropertyName id, Object value)
        {
            m_ExposedReferences.RemoveAll(r => r.id == id);
            m_ExposedReferences.Add(new Reference { id = id, value = value });
        }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            var reference = m_ExposedReferences.Find(r => r.id == id);
            idValid = reference is not null;
            return reference?.value;
        }

        [Serializable]
        private class Binding
        {
            public Object key;
            public Object value;
        }

        [Serializable]
        private class Reference
        {
            public PropertyName id;
            public Object value;
        }
    }
}
