using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// The id of a room prefab and its load: Load brings the prefab (the room id is its addressable
    /// key) and holds it until Clear releases it.
    /// </summary>
    [Serializable]
    public class RoomHandle
    {
        [SerializeField] private string _id;

        [NonSerialized] private AsyncOperationHandle<GameObject> _loadOperation;

        public string Id => _id;

        /// <summary>
        /// The loaded prefab's room, null before Load and after Clear.
        /// </summary>
        public Room LoadedPrefab { get; private set; }

        /// <summary>
        /// A different id releases the prefab loaded for the previous one.
        /// </summary>
        public void SetId(string id)
        {
            if (id != _id)
            {
                Clear();
            }

            _id = id;
        }

        public IEnumerator Load()
        {
            Clear();
            if (string.IsNullOrEmpty(_id))
            {
                yield break;
            }

            _loadOperation = Addressables.LoadAssetAsync<GameObject>(_id);
            yield return _loadOperation;
            var prefab = _loadOperation.Result;
            LoadedPrefab = prefab != null ? prefab.GetComponent<Room>() : null;
        }

        public void Clear()
        {
            if (_loadOperation.IsValid())
            {
                Addressables.Release(_loadOperation);
            }

            _loadOperation = default;
            LoadedPrefab = null;
        }
    }
}
