using System;
using UnityEngine.AddressableAssets;

namespace Values
{
    /// <summary>
    /// Addressable reference to a sprite list asset, loaded on demand.
    /// </summary>
    [Serializable]
    public class SpriteListAAReference : AssetReferenceT<SpriteListValue>
    {
        public SpriteListAAReference()
        {
        }

        public SpriteListAAReference(string guid) : base(guid)
        {
        }
    }
}
