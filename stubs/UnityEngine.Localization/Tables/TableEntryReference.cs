// Stand-in for Localization's TableEntryReference (UnityEngine.Localization.Tables): which entry of a table, by its key
// or its id. A string (key) or a long (id) converts to one.
using System;

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableEntryReference : IEquatable<TableEntryReference>
    {
        [SerializeField] private long m_KeyId;
        [SerializeField] private string m_Key;

        public enum Type
        {
            Empty,
            Name,
            Id,
        }

        public Type ReferenceType => m_KeyId != 0 ? Type.Id : string.IsNullOrEmpty(m_Key) ? Type.Empty : Type.Name;

        public string Key => m_Key;

        public long KeyId => m_KeyId;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };

        public static implicit operator TableEntryReference(long keyId) => new TableEntryReference { m_KeyId = keyId };

        /// <summary>The entry's key, found through the table's shared data for a reference by id.</summary>
        public string ResolveKeyName(SharedTableData sharedData)
        {
            switch (ReferenceType)
            {
                case Type.Name:
                    return m_Key;
                case Type.Id:
                    return sharedData?.GetKey(m_KeyId) ?? $"Key Id {m_KeyId}";
                default:
                    return null;
            }
        }

        public bool Equals(TableEntryReference other) =>
            ReferenceType == other.ReferenceType && (ReferenceType == Type.Id ? m_KeyId == other.m_KeyId : m_Key == other.m_Key);

        public override bool Equals(object obj) => obj is TableEntryReference other && Equals(other);

        public override int GetHashCode() => ReferenceType == Type.Id ? m_KeyId.GetHashCode() : (m_Key ?? "").GetHashCode();

        public override string ToString() => ReferenceType == Type.Id ? $"TableEntryReference({m_KeyId})" : $"TableEntryReference({m_Key})";
    }
}
