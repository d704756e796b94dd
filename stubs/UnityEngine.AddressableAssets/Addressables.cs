// Stand-in for Addressables (UnityEngine.AddressableAssets): an in-memory catalogue, key -> asset, that the host fills
// with Register. Loads and instantiations return handles that complete one frame later through the coroutine loop, or
// at once on WaitForCompletion; an instantiation clones the registered prefab with Object.Instantiate. A key is a
// string, an AssetReference (its RuntimeKey) or an IResourceLocation (its PrimaryKey).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, Object> Catalogue = new Dictionary<string, Object>();

        /// <summary>Host: makes an asset (a prefab, a sprite, a table...) loadable under a key.</summary>
        public static void Register(object key, Object asset)
        {
            Catalogue[KeyOf(key)] = asset;
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var name = KeyOf(key);
            return new AsyncOperationHandle<TObject>(new AsyncOperationBase(
                $"LoadAssetAsync<{typeof(TObject).Name}>({name})", () => Find<TObject>(name), null));
        }

        /// <summary>Loads the prefab under the key and clones it; releasing the handle destroys the clone.</summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null,
            bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var name = KeyOf(key);
            return new AsyncOperationHandle<GameObject>(new AsyncOperationBase(
                $"InstantiateAsync({name})",
                () => Object.Instantiate(Find<GameObject>(name), parent, instantiateInWorldSpace),
                instance => Object.Destroy((GameObject)instance)));
        }

        /// <summary>The locations of the assets under the key (of the given type, when one is given); empty when none.</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            var name = KeyOf(key);
            return new AsyncOperationHandle<IList<IResourceLocation>>(new AsyncOperationBase(
                $"LoadResourceLocationsAsync({name})",
                () =>
                {
                    IList<IResourceLocation> locations = new List<IResourceLocation>();
                    if (Catalogue.TryGetValue(name, out var asset) && asset != null && (type == null || type.IsInstanceOfType(asset)))
                    {
                        locations.Add(new ResourceLocationBase(name, asset.GetType()));
                    }
                    return locations;
                },
                null));
        }

        public static void Release(AsyncOperationHandle handle)
        {
            ReleaseHandle(handle.Operation);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            ReleaseHandle(handle.Operation);
        }

        /// <summary>Releases the latest operation that produced this asset or instance.</summary>
        public static void Release<TObject>(TObject obj)
        {
            var operation = AsyncOperationBase.Live.LastOrDefault(o => o.Status == AsyncOperationStatus.Succeeded && ReferenceEquals(o.Result, obj));
            if (operation == null)
            {
                Debug.LogError($"Addressables.Release was called on {obj}, which Addressables did not load.");
                return;
            }
            operation.Release();
        }

        /// <summary>Releases an instantiation's handle, destroying the instance.</summary>
        public static bool ReleaseInstance(AsyncOperationHandle handle)
        {
            return ReleaseHandle(handle.Operation);
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle)
        {
            return ReleaseHandle(handle.Operation);
        }

        private static bool ReleaseHandle(AsyncOperationBase operation)
        {
            if (operation == null || operation.Released)
            {
                Debug.LogError("Addressables: attempting to release an invalid operation handle.");
                return false;
            }
            operation.Release();
            return true;
        }

        private static TObject Find<TObject>(string key)
        {
            if (!Catalogue.TryGetValue(key, out var asset) || asset == null)
            {
                throw new KeyNotFoundException($"No asset found for key '{key}'.");
            }
            if (asset is TObject found)
            {
                return found;
            }
            throw new InvalidCastException($"The asset for key '{key}' is a {asset.GetType().Name}, not a {typeof(TObject).Name}.");
        }

        private static string KeyOf(object key)
        {
            switch (key)
            {
                case AssetReference reference:
                    return reference.RuntimeKey?.ToString();
                case IResourceLocation location:
                    return location.PrimaryKey;
                default:
                    return key?.ToString() ?? "";
            }
        }
    }
}
