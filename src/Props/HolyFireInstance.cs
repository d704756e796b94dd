/*
 * Scene side of a holy fire. Init names and places the object at its node, sets depth sorting,
 * starts a looping animation at zero alpha and arms a dummy character with a weapon from the
 * sheet, and HolyFire then uses that character as the attacker. Reveal fades the sprite in
 * afterwards. The anim player and depth sortable are used without null checks, so both must be
 * assigned.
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
    internal class HolyFireInstance : MonoBehaviour
    {
        [SerializeField] private DummyCharacterInstance _dummyCharacterInstance;
        [SerializeField] private WeaponInstance _dummyWeaponInstance;
        [SerializeField] private float _revealDuration = 0.3f;

        [SerializeField] private CharacterAnimPlayer _animPlayer;
        [SerializeField] private DepthSortable _depthSortable;
        [SerializeField] private CharacterDepth _depth;

        /// <summary>
        /// Marks that the handle below was set and not yet released. That handle is released when
        /// SetPrefabInstantiateOperation replaces it.
        /// </summary>
        private bool _hasPrefabInstantiateOperation;
        private AsyncOperationHandle<GameObject> _prefabInstantiateOperation;

        private void ReleasePrefabInstantiateOperation()
        {
            if (_hasPrefabInstantiateOperation)
            {
                Addressables.ReleaseInstance(_prefabInstantiateOperation);
                _hasPrefabInstantiateOperation = false;
            }
        }

        internal SpriteRenderer Renderer => _animPlayer.Renderer;
        internal CharacterInstance CharacterInstance => _dummyCharacterInstance;
        internal WeaponInstance WeaponInstance => _dummyWeaponInstance;

        internal void Init(Node origin, WeaponSheet weapon, OrientedMsAnimation anim)
        {
            name = $"{weapon.DisplayName} [{origin}]";
            _depthSortable.CurrentNode = origin;
            // Starts transparent so that Reveal can fade it to 1 over _revealDuration.
            _animPlayer.Renderer.SetAlpha(0f);
            _animPlayer.InitTick();
            _animPlayer.Loop(anim, false, true);

            transform.position = origin.ElevatedPosition;
            if (_depth.IsNotNull() && origin != null)
            {
                // Removes the elevation offset, so the depth component gets origin.Position
                // together with the node's z.
                Vector3 offset = origin.ElevatedPosition - origin.Position;
                _depth.UpdatePosition(origin.ElevatedPosition - offset, origin.z);
            }
            // The weapon is initialised before BossSetWeapon hands it to the dummy at the origin.
            _dummyWeaponInstance.Init(weapon);
            _dummyCharacterInstance.SetHP();
            _dummyCharacterInstance.BossSetWeapon(_dummyWeaponInstance, origin);
        }

        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> prefabLoadOperation)
        {
            ReleasePrefabInstantiateOperation();
            _prefabInstantiateOperation = prefabLoadOperation;
            _hasPrefabInstantiateOperation = true;
        }

        public IEnumerator Reveal()
        {
            yield return Renderer.LerpAlpha(1f, _revealDuration);
        }
    }
}
