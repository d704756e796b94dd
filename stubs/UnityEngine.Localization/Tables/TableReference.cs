// Stand-in for Localization's TableReference (UnityEngine.Localization.Tables): which string table, by its collection
// name. A string converts to one.
using System;

namespace UnityEngine.Localization.Tables
{
    /// <summary>
    /// Names a table only by collection name; the library's TableReference can also refer to one by
    /// Guid.
    /// </summary>
    [Serializable]
    public struct TableReference : IEquatable<TableReference>
    {
        [SerializeField] private string m_TableCollectionName;

        public enum Type
        {
            Empty,
            Name,
        }

        public Type ReferenceType => string.IsNullOrEmpty(m_TableCollectionName) ? Type.Empty : Type.Name;

        public string TableCollectionName => m_TableCollectionName ?? "";

        public static implicit operator TableReference(string tableCollectionName) =>
            new TableReference { m_TableCollectionName = tableCollectionName };

        public bool Equals(TableReference other) => TableCollectionName == other.TableCollectionName;

        public override bool Equals(object obj) => obj is TableReference other && Equals(other);

        public override int GetHashCode() => TableCollectionName.GetHashCode();

        public override string ToString() => $"TableReference({TableCollectionName})";
    }
}
