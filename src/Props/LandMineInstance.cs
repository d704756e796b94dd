/*
 * Scene side of a land mine. Init names and places the object at a node and arms a dummy character
 * with a weapon from the sheet, so the mine can act as an attacker. SetAnims loads an animation
 * table through Addressables on first use and caches the idle, buzzing and explosion clips, so it
 * must finish before Blink, BlowUp or PlayAnim use them. Blink falls back to flashing the sprite
 * colour when there is no buzzing clip or no player. OnDestroy releases both the table load and
 * the prefab instance.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class LandMineInstance : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private CharacterAnimPlayer _animPlayer;
        [SerializeField] private DummyCharacterInstance _dummyCharacterInstance;
        [SerializeField] private WeaponInstance _dummyWeaponInstance;
        [SerializeField] private DepthSortable _depthSortable;

        /// <summary>
        /// Kept so the loaded table can be released, and a non-null AnimsTable marks that a load is
        /// held.
        /// </summary>
        private AsyncOperationHandle<CharacterAnimationsTable> _animsTableLoadOperation;
        private CharacterAnimationsTable AnimsTable { get; set; }

        private bool _hasPrefabInstantiateOperation;
        private AsyncOperationHandle<GameObject> _prefabInstantiateOperation;
        private OrientedMsAnimation Buzzing { get; set; }
        private OrientedMsAnimation Explosion { get; set; }

        internal CharacterInstance CharacterInstance => _dummyCharacterInstance;
        internal SpriteRenderer Renderer => _renderer;
        internal CharacterAnimPlayer AnimPlayer => _animPlayer;

        private void OnDestroy()
        {
            ReleaseAnimsTable();
            ReleasePrefab();
        }

        private void ReleasePrefab()
        {
            if (_hasPrefabInstantiateOperation)
            {
                Addressables.ReleaseInstance(_prefabInstantiateOperation);
                _hasPrefabInstantiateOperation = false;
            }
        }

        private void ReleaseAnimsTable()
        {
            if (AnimsTable != null)
            {
                Addressables.Release(_animsTableLoadOperation);
                AnimsTable = null;
            }
        }

        /// <summary>
        /// Stores the handle so that OnDestroy can release it.
        /// </summary>
        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> asyncOperation)
        {
            _prefabInstantiateOperation = asyncOperation;
            _hasPrefabInstantiateOperation = true;
        }

        public void Init(Node origin, WeaponSheet weapon)
        {
            name = $"{weapon.DisplayName} [{origin}]";
            transform.position = origin.ElevatedPosition;
            _dummyWeaponInstance.Init(weapon);
            _dummyCharacterInstance.SetHP();
            _dummyCharacterInstance.BossSetWeapon(_dummyWeaponInstance, origin);
            _depthSortable.CurrentNode = origin;
        }

        public IEnumerator SetAnims(bool playIdle = true)
        {
            // The table is loaded once per object, and later calls reuse it and only refresh the
            // clips.
            if (AnimsTable == null)
            {
                _animsTableLoadOperation = CharacterAnimationsTable.LoadAsync("electromine");
                yield return _animsTableLoadOperation;

                AnimsTable = _animsTableLoadOperation.Result;
            }

            OrientedMsAnimation idle = AnimsTable.GetAnim("idle")?.GetOrientedAnim("front", true);
            Buzzing = AnimsTable.GetAnim("buzzing")?.GetOrientedAnim("front", true);
            Explosion = AnimsTable.GetAnim("explosion")?.GetOrientedAnim("front", true);

            AnimPlayer.InitTick();
            // With playIdle false, idle is only registered as the fallback instead of being looped
            // now.
            if (playIdle)
            {
                AnimPlayer.Loop(idle, false);
            }
            else
            {
                AnimPlayer.SetFallback(idle);
            }
        }

        public IEnumerator PlayAnim(string anim, bool cancelLoop = false)
        {
            if (cancelLoop)
            {
                AnimPlayer.CancelLoop();
            }
            // Uses the first oriented variant of the named animation, then waits on that clip
            // through WaitForCurrentChange.
            OrientedMsAnimation clip = AnimsTable.GetAnim(anim).OrientedAnims.SafeGet(0);
            AnimPlayer.PlayOnce(clip, false);
            yield return AnimPlayer.WaitForCurrentChange(clip);
        }

        internal IEnumerator Blink()
        {
            if (Buzzing != null && _animPlayer.IsNotNull())
            {
                _animPlayer.PlayOnce(Buzzing, false);
                yield return _animPlayer.WaitForCurrentChange(Buzzing);
            }
            else
            {
                const float duration = 1f;
                const float interval = .2f;

                float timer = 0;
                while (timer < duration)
                {
                    // Swaps between white and red every 0.2 s for 1 s, which gives about five
                    // swaps. A colour that is neither white nor red starts the cycle at white.
                    _renderer.color = (_renderer.color == Color.white) ? Color.red : Color.white;
                    yield return new RentetorWaitForSeconds(interval);
                    timer += interval;
                }
                // Ends as fully transparent black, which hides the sprite.
                _renderer.color = new Color(0, 0, 0, 0);
            }
        }

        internal IEnumerator BlowUp()
        {
            // Without a player or an explosion clip, the coroutine ends at once.
            if (_animPlayer.IsNull() || Explosion == null)
            {
                yield break;
            }
            _animPlayer.PlayOnce(Explosion, false);
            yield return _animPlayer.WaitForCurrentChange(Explosion);
        }
    }
}
