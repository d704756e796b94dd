// Stand-in for Addressables' AssetReference and its typed kinds (UnityEngine.AddressableAssets): a serialized key
// (the asset's guid in the engine, any string here) that loads or instantiates through Addressables.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid ?? "";
        }

        /// <summary>The catalogue key: the serialized guid.</summary>
        public virtual object RuntimeKey => m_AssetGUID;

        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(RuntimeKey);

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false) =>
            Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT()
        {
        }

        public AssetReferenceT(string guid) : base(guid)
        {
        }

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject()
        {
        }

        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }

    /// <summary>A sprite of a sprite atlas; its key is the one the sprite was registered under.</summary>
    [Serializable]
    public class AssetReferenceAtlasedSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceAtlasedSprite()
        {
        }

        public AssetReferenceAtlasedSprite(string guid) : base(guid)
        {
        }
    }
}
