/*
 * Scene side of a trampoline prop. Start loads six animation tables, and OnDestroy releases them
 * along with the Addressables instance. It plays clips and sound effects for falling in, landing,
 * jumping and dying. A second renderer shows a remaining-uses counter picked from the count
 * sprites. Reveal drops the body from above and then fades the counter in, while RevealImmediate
 * shows both at once in the idle loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using System.Runtime.CompilerServices;
using Rentetor.ValleLia.Characters;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools.Audio;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[assembly: InternalsVisibleTo("TacticMap.Tests")]

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class TrampolineInstance : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private CharacterAnimPlayer _animPlayer;
        [SerializeField] private DepthSortable _depthSortable;
        [SerializeField] private SpriteRenderer _countRenderer;
        [SerializeField] private int _activationDelay = 14;

        #region Anims
        [Serializable]
        class Handle : AnimHandle
        {
            protected override string GetTableId()
            {
                return "trampoline";
            }
        }
        [SerializeField] private Handle _count;
        [SerializeField] private Handle _fall;
        [SerializeField] private Handle _land;
        [SerializeField] private Handle _idle;
        [SerializeField] private Handle _activation;
        [SerializeField] private Handle _death;
        #endregion
        #region AudioSystem
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _spawnSfx;
        [SerializeField] private AudioEvent _jumpSfx;
        [SerializeField] private AudioEvent _deathSfx;
        #endregion
        private bool _hasPrefabInstantiateOperation;
        private AsyncOperationHandle<GameObject> _prefabInstantiateOperation;

        /// <summary>
        /// Loads one table at a time, each after the previous one finishes.
        /// </summary>
        private IEnumerator Start()
        {
            yield return _count.LoadTable();
            yield return _fall.LoadTable();
            yield return _land.LoadTable();
            yield return _idle.LoadTable();
            yield return _activation.LoadTable();
            yield return _death.LoadTable();

        }

        private void OnDestroy()
        {
            _count.ReleaseTable();
            _fall.ReleaseTable();
            _land.ReleaseTable();
            _idle.ReleaseTable();
            _activation.ReleaseTable();
            _death.ReleaseTable();
            ReleasePrefab();
        }

        internal SpriteRenderer Renderer => _renderer;
        internal CharacterAnimPlayer AnimPlayer => _animPlayer;
        /// <summary>
        /// The activation clip's sprites, which is the list PlayAnim recognises.
        /// </summary>
        internal List<Sprite> Activation => _activation.GetOrientedAnim().Sprites;
        internal int ActivationDelay => _activationDelay;

        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> preloadLoadOperation)
        {
            // Releases any held instance before storing the new handle.
            ReleasePrefab();
            _prefabInstantiateOperation = preloadLoadOperation;
            _hasPrefabInstantiateOperation = true;
        }

        public void Init(Node origin)
        {
            name = $"Trampoline [{origin}]";
            transform.position = origin.ElevatedPosition;
            _depthSortable.CurrentNode = origin;
        }

        public void SetUses(int uses)
        {
            // Counter sprites are indexed from zero, so 3 uses reads index 2 through SafeGet.
            Sprite countSprite = _count.GetSprites().SafeGet(uses - 1);
            _countRenderer.SafeSetSprite(countSprite);
        }

        public void Hide()
        {
            _renderer.SafeSetAlpha(0f);
            _countRenderer.SafeSetAlpha(0f);
        }

        public void RevealImmediate()
        {
            _animPlayer.InitTick();
            _animPlayer.Loop(_idle.GetOrientedAnim(), false);
            _renderer.SafeSetAlpha(1f);
            _countRenderer.SafeSetAlpha(1f);
        }

        public IEnumerator Reveal()
        {
            // Resets the player's tick before the fall clip starts.
            AnimPlayer.InitTick();
            yield return Fall();

            yield return _countRenderer.LerpAlpha(1f, 0.3f);
        }

        public IEnumerator Destroy()
        {
            // Hides the counter and stops the loop before the death clip and its sound, then waits
            // on that clip.
            _countRenderer.SafeSetAlpha(0f);
            AnimPlayer.CancelLoop();
            OrientedMsAnimation anim = _death.GetOrientedAnim();
            AnimPlayer.PlayOnce(anim, false);
            _audioPlayer.SafePlay(_deathSfx, transform);
            yield return AnimPlayer.WaitForCurrentChange(anim);
        }

        public IEnumerator PlayAnim(List<Sprite> sprites)
        {
            // Plays only when the given sprites match the activation clip's sprites, and any other
            // list does nothing.
            if (sprites.Identical(_activation.GetSprites()))
            {
                OrientedMsAnimation anim = _activation.GetOrientedAnim();
                AnimPlayer.PlayOnce(anim, false);
                _audioPlayer.SafePlay(_jumpSfx, transform);
                yield return AnimPlayer.WaitForCurrentChange(anim);
            }
        }

        private void ReleasePrefab()
        {
            if (_hasPrefabInstantiateOperation)
            {
                Addressables.ReleaseInstance(_prefabInstantiateOperation);
                _hasPrefabInstantiateOperation = false;
            }
        }

        private IEnumerator Fall()
        {
            // Starts 5 units above the resting point and drops back over 0.5 s, so a resting y of
            // 2 starts at y 7.
            Vector3 goal = transform.position.AddY(5);
            Vector3 destination = transform.position;
            // The 0.1 s fade-in runs alongside the fall and is awaited at the end.
            WaitForRentetorCoroutine fade = CoroutineHelper.StartCoroutine(_renderer.LerpAlpha(1f, 0.1f));
            this.SetPosition(goal);
            AnimPlayer.Loop(_fall.GetOrientedAnim(), false);

            _audioPlayer.SafePlay(_spawnSfx, transform);
            yield return transform.LerpPosition(0.5f, destination);

            OrientedMsAnimation anim = _land.GetOrientedAnim();
            // Idle is set as the fallback before the land clip plays once, and the routine waits
            // on that clip.
            AnimPlayer.SetFallback(_idle.GetOrientedAnim());
            AnimPlayer.PlayOnce(anim, false);
            yield return AnimPlayer.WaitForCurrentChange(anim);

            yield return fade;
        }
    }
}
