// Stand-in for ResourceManagement's IResourceLocation (UnityEngine.ResourceManagement.ResourceLocations): where an
// addressable asset is found; here an entry of the in-memory catalogue.
using System;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        /// <summary>The key the asset was registered under.</summary>
        string PrimaryKey { get; }

        string InternalId { get; }

        Type ResourceType { get; }
    }

    internal sealed class ResourceLocationBase : IResourceLocation
    {
        internal ResourceLocationBase(string key, Type resourceType)
        {
            PrimaryKey = key;
            ResourceType = resourceType;
        }

        public string PrimaryKey { get; }

        public string InternalId => PrimaryKey;

        public Type ResourceType { get; }

        public override string ToString() => PrimaryKey;
    }
}
