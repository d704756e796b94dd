// Stand-in for UnityEngine.Material: holds the shader properties and keywords set on it, by name or by id
// (Shader.PropertyToID); nothing is rendered. As in the engine, an int property is stored as a float.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] private List<Property> m_Properties = new List<Property>();
        [SerializeField] private List<string> m_Keywords = new List<string>();

        /// <summary>
        /// An empty material. The engine makes materials from shaders, which are not modelled here; the host makes
        /// them with this constructor.
        /// </summary>
        public Material()
        {
        }

        /// <summary>A copy of source, with its name, properties and keywords.</summary>
        public Material(Material source)
        {
            name = source.name;
            foreach (var property in source.m_Properties)
            {
                m_Properties.Add(new Property { id = property.id, value = Copy(property.value) });
            }
            m_Keywords.AddRange(source.m_Keywords);
        }

        public void SetFloat(string name, float value) => Set(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => Set(nameID, value);

        public void SetInt(string name, int value) => Set(Shader.PropertyToID(name), (float)value);

        public void SetInt(int nameID, int value) => Set(nameID, (float)value);

        public void SetVector(string name, Vector4 value) => Set(Shader.PropertyToID(name), value);

        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);

        /// <summary>Stores a copy of values, so later changes to the caller's array do not reach the material.</summary>
        public void SetVectorArray(string name, Vector4[] values) => Set(Shader.PropertyToID(name), values.Clone());

        public float GetFloat(int nameID) => Get(nameID) is float value ? value : 0f;

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword))
            {
                m_Keywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);

        private void Set(int id, object value)
        {
            var property = m_Properties.Find(p => p.id == id);
            if (property is null)
            {
                m_Properties.Add(new Property { id = id, value = value });
            }
            else
            {
                property.value = value;
            }
        }

        private object Get(int id) => m_Properties.Find(p => p.id == id)?.value;

        private static object Copy(object value) => value is Array array ? array.Clone() : value;

        [Serializable]
        private class Property
        {
            public int id;
            public object value;
        }
    }
}
