// Stand-in for UnityEngine.PropertyName: a name used as a key (for exposed references), compared by its text.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps and compares the name's text, where Unity's PropertyName keeps only an int id made
    /// from the name.
    /// </summary>
    [Serializable]
    public struct PropertyName : IEquatable<PropertyName>
    {
        [SerializeField] private string m_Name;

        public PropertyName(string name)
        {
            m_Name = name;
        }

        public static implicit operator PropertyName(string name) => new PropertyName(name);

        public static bool operator ==(PropertyName lhs, PropertyName rhs) => lhs.Equals(rhs);

        public static bool operator !=(PropertyName lhs, PropertyName rhs) => !lhs.Equals(rhs);

        public bool Equals(PropertyName other) => (m_Name ?? "") == (other.m_Name ?? "");

        public override bool Equals(object other) => other is PropertyName name && Equals(name);

        public override int GetHashCode() => (m_Name ?? "").GetHashCode();

        public override string ToString() => m_Name ?? "";
    }
}
