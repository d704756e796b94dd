/*
 * Drives a flame prop's scene object. Init names and places it at a map node, starts a looping
 * animation at zero alpha, and arms a dummy character with a weapon built from a weapon sheet so
 * the flame can act as an attacker. Reveal then fades the sprite in, so Init must run first. An
 * Addressables instantiation handle given by the spawner is kept, and it is released when a new
 * one replaces it or when the object is destroyed.
 */
using System.Collections;
using Rentetor.Extensions;
using Rentetor.ValleLia.Characters;
using UnityEngine.AddressableAssets;
using UnityEngine;
using Rentetor.Rendering;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class FlameInstance : MonoBehaviour
    {
        [SerializeField] private DummyCharacterInstance _dummyCharacterInstance;
        [SerializeField] private WeaponInstance _dummyWeaponInstance;
        [SerializeField] private float _revealDuration = 0.3f;

        [SerializeField] private CharacterAnimPlayer _animPlayer;
        [SerializeField] private DepthSortable _depthSortable;
        [SerializeField] private CharacterDepth _depth;

        /// <summary>
        /// True only while the handle below came from SetPrefabInstantiateOperation and has not
        /// been released yet. The release code checks this flag rather than the handle.
        /// </summary>
        private bool _hasPrefabInstantiateOperation;
        private AsyncOperationHandle<GameObject> _prefabInstantiateOperation;

        /// <summary>
        /// Null when no anim player is assigned, which is why Reveal checks the player first.
        /// </summary>
        internal SpriteRenderer Renderer => _animPlayer.Safe()?.Renderer;
        internal CharacterInstance CharacterInstance => _dummyCharacterInstance;
        internal WeaponInstance WeaponInstance => _dummyWeaponInstance;

        private void OnDestroy()
        {
            ReleasePrefabInstantiateOperation();
        }

        private void ReleasePrefabInstantiateOperation()
        {
            if (_hasPrefabInstantiateOperation)
            {
                Addressables.ReleaseInstance(_prefabInstantiateOperation);
                _hasPrefabInstantiateOperation = false;
            }
        }

        /// <summary>
        /// Releases any handle already held before storing the new one, so at most one
        /// instantiation is owned at a time.
        /// </summary>
        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> prefabLoadOperation)
        {
            ReleasePrefabInstantiateOperation();
            _prefabInstantiateOperation = prefabLoadOperation;
            _hasPrefabInstantiateOperation = true;
        }

        public IEnumerator Reveal()
        {
            if (_animPlayer.IsNotNull())
            {
                yield return Renderer.LerpAlpha(1f, _revealDuration);
            }
        }

        public void Init(Node origin, WeaponSheet weapon, OrientedMsAnimation anim)
        {
            name = $"{weapon.DisplayName} [{origin}]";
            if (_depthSortable.IsNotNull())
            {
                _depthSortable.CurrentNode = origin;
            }
            if (_animPlayer.IsNotNull())
            {
                // Starts fully transparent, and Reveal lerps alpha to 1 over _revealDuration (0.3
                // s by default).
                _animPlayer.Renderer.SetAlpha(0f);
                _animPlayer.InitTick();
                _animPlayer.Loop(anim, false, true);
            }

            transform.position = origin.ElevatedPosition;
            if (_depth.IsNotNull() && origin != null)
            {
                // Subtracting the elevation offset brings the point back to origin.Position. For
                // example, elevated (2, 3.5, 0) over ground (2, 3, 0) gives offset (0, 0.5, 0), so
                // (2, 3, 0) is passed with the node's z.
                Vector3 offset = origin.ElevatedPosition - origin.Position;
                _depth.UpdatePosition(origin.ElevatedPosition - offset, origin.z);
            }
            // The weapon is initialised from the sheet before BossSetWeapon hands it to the dummy
            // at the origin node.
            _dummyWeaponInstance.Init(weapon);
            _dummyCharacterInstance.SetHP();
            _dummyCharacterInstance.BossSetWeapon(_dummyWeaponInstance, origin);
        }

        /// <summary>
        /// Replaces the serialized dummies, and Init and the exposed properties use whichever pair
        /// was set last.
        /// </summary>
        public void SetDummies(DummyCharacterInstance dummy, WeaponInstance weapon)
        {
            _dummyCharacterInstance = dummy;
            _dummyWeaponInstance = weapon;
        }
    }
}
