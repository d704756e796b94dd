/*
 * Owns the addressable handles behind a ground-impact visual: an instantiated prefab and a loaded
 * sprite. Each handle is released before it is replaced, and both are released on destroy.
 * LoadSprite is a coroutine that waits for the sprite load and assigns the result only if the
 * handle is still valid.
 */
namespace Rentetor.ValleLia.TacticMap
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.AddressableAssets;
    using UnityEngine.ResourceManagement.AsyncOperations;

    public class GroundImpactView : MonoBehaviour
    {
        //CACHE
        [SerializeField] private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// Set from outside through SetPrefabInstantiateOperation, this flag records whether
        /// _prefabLoadOperation holds an instance that still needs releasing.
        /// </summary>
        private bool _hasPrefabInstantiateOperation;
        private AsyncOperationHandle<GameObject> _prefabLoadOperation;
        private AsyncOperationHandle<Sprite> _spriteLoadOperation;
        private Sprite _sprite;

        public SpriteRenderer SpriteRenderer => _spriteRenderer;

        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> asyncOperation)
        {
            // Releasing first means that replacing the handle does not leave the previous instance
            // loaded.
            ReleasePrefab();

            _prefabLoadOperation = asyncOperation;
            _hasPrefabInstantiateOperation = true;
        }

        private void ReleasePrefab()
        {
            if (_hasPrefabInstantiateOperation)
            {
                Addressables.ReleaseInstance(_prefabLoadOperation);
                _hasPrefabInstantiateOperation = false;
            }
        }

        public IEnumerator LoadSprite(AssetReferenceAtlasedSprite spriteRef)
        {
            ReleaseSprite();

            _spriteLoadOperation = Addressables.LoadAssetAsync<Sprite>(spriteRef.RuntimeKey);
            yield return _spriteLoadOperation;
            // If ReleaseSprite ran during the wait, for example from OnDestroy, the handle is
            // invalid and the renderer is left untouched.
            if (!_spriteLoadOperation.IsValid()) yield break;
            
            _sprite = _spriteLoadOperation.Result;
            _spriteRenderer.sprite = _spriteLoadOperation.Result;
        }

        private void ReleaseSprite()
        {
            // Release is keyed on the handle, so a pending or failed load is released too.
            if (_spriteLoadOperation.IsValid())
            {
                Addressables.Release(_spriteLoadOperation);
                _spriteLoadOperation = default;
                _sprite = null;
                _spriteRenderer.sprite = null;
            }
        }

        private void OnDestroy()
        {
            ReleaseSprite();
            ReleasePrefab();
        }
    }
}
