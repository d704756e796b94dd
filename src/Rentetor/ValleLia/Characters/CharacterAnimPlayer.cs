using System;
using System.Collections;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// Plays oriented animations on a sprite renderer, one sprite per tick of the animation clock
    /// while the tick is on (InitTick, StopTick). A one-shot (PlayOnce) runs to its last sprite;
    /// then the fallback loops if one is set (Loop sets it too), otherwise the last sprite stays
    /// shown and Current becomes null.
    /// </summary>
    [AddComponentMenu("ValleLia/Characters/CharacterAnimPlayer")]
    public class CharacterAnimPlayer : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;

        private OrientedMsAnimation _fallback;
        private int _frame;
        private bool _flip;
        private bool _looping;
        private bool _ticking;
        /// <summary>
        /// Counts the changes of the current animation, so a wait ends when a one-shot gives way
        /// even to the same animation.
        /// </summary>
        private int _playId;
        private Action _onTick;
        private bool _hasPrefabInstantiateOperation;
        private AsyncOperationHandle<GameObject> _prefabInstantiateOperation;

        public SpriteRenderer Renderer => _renderer;

        /// <summary>
        /// The animation running, null when nothing plays.
        /// </summary>
        public OrientedMsAnimation Current { get; private set; }

        public bool IsPlaying => Current != null;

        /// <summary>
        /// True while the current animation is a loop, the fallback included.
        /// </summary>
        public bool PlayingLoop => Current != null && _looping;

        private Action OnTickAction => _onTick ??= OnTick;

        private void OnDestroy()
        {
            StopTick();
            if (_hasPrefabInstantiateOperation)
            {
                _hasPrefabInstantiateOperation = false;
                Addressables.ReleaseInstance(_prefabInstantiateOperation);
            }
        }

        /// <summary>
        /// Keeps the instantiation handle of this player's prefab, released when it is destroyed.
        /// </summary>
        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> operation)
        {
            if (_hasPrefabInstantiateOperation)
            {
                Addressables.ReleaseInstance(_prefabInstantiateOperation);
            }
            _prefabInstantiateOperation = operation;
            _hasPrefabInstantiateOperation = true;
        }

        public void InitTick()
        {
            if (_ticking)
            {
                return;
            }
            _ticking = true;
            Tick.Register(OnTickAction, true);
        }

        public void StopTick()
        {
            if (!_ticking)
            {
                return;
            }
            _ticking = false;
            Tick.Register(OnTickAction, false);
        }

        /// <summary>
        /// Plays anim once; a null anim just stops the current one.
        /// </summary>
        public void PlayOnce(OrientedMsAnimation anim, bool flip = false)
        {
            Begin(anim, flip, false, 0);
        }

        /// <summary>
        /// Loops anim from now on, from a random sprite when randomiseFirstFrame is set; anim also
        /// becomes the fallback.
        /// </summary>
        public void Loop(OrientedMsAnimation anim, bool flip = false, bool randomiseFirstFrame = false)
        {
            _fallback = anim;
            int count = anim?.Sprites.Count ?? 0;
            int frame = randomiseFirstFrame && count > 0 ? UnityEngine.Random.Range(0, count) : 0;
            Begin(anim, flip, true, frame);
        }

        public IEnumerator PlayRoutine(OrientedMsAnimation anim, bool flip = false)
        {
            PlayOnce(anim, flip);
            yield return WaitForCurrentChange(anim);
        }

        /// <summary>
        /// The animation looped once the current one ends. With nothing playing, it starts now.
        /// </summary>
        public void SetFallback(OrientedMsAnimation anim = null)
        {
            _fallback = anim;
            if (Current == null && anim != null)
            {
                Begin(anim, _flip, true, 0);
            }
        }

        /// <summary>
        /// Drops the fallback: the current animation ends on its last sprite, a loop at the end of
        /// its cycle.
        /// </summary>
        public void CancelLoop()
        {
            _fallback = null;
        }

        /// <summary>
        /// Waits until anim is no longer the current animation (at once when it is not).
        /// </summary>
        public IEnumerator WaitForCurrentChange(OrientedMsAnimation anim)
        {
            if (anim == null || Current != anim)
            {
                yield break;
            }
            int playId = _playId;
            while (this != null && _playId == playId)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Forgets the current animation; the shown sprite and the fallback stay.
        /// </summary>
        public void ClearCurrent()
        {
            SetCurrent(null, false);
        }

        /// <summary>
        /// Forgets the current animation and the fallback and clears the sprite.
        /// </summary>
        public void ClearAll()
        {
            _fallback = null;
            SetCurrent(null, false);
            if (_renderer != null)
            {
                _renderer.sprite = null;
            }
        }

        public void SkipFrames(int count)
        {
            for (int i = 0; i < count && Current != null; i++)
            {
                OnTick();
            }
        }

        /// <summary>
        /// Takes over the state of source: its animation, sprite, facing and fallback.
        /// </summary>
        public void Copy(CharacterAnimPlayer source)
        {
            _fallback = source._fallback;
            _flip = source._flip;
            _frame = source._frame;
            SetCurrent(source.Current, source._looping);
            Show();
        }

        private void Begin(OrientedMsAnimation anim, bool flip, bool looping, int frame)
        {
            _flip = flip;
            _frame = frame;
            SetCurrent(anim, looping);
            if (anim != null)
            {
                Show();
            }
        }

        private void SetCurrent(OrientedMsAnimation anim, bool looping)
        {
            Current = anim;
            _looping = looping;
            _playId++;
        }

        private void OnTick()
        {
            if (Current == null)
            {
                return;
            }

            _frame++;
            if (_frame < Current.Sprites.Count)
            {
                Show();
                return;
            }

            // End of the sprites: a loop wraps, anything else gives way to the fallback or stops on
            // its last sprite.
            if (_fallback == null)
            {
                SetCurrent(null, false);
                return;
            }
            _frame = 0;
            if (_fallback != Current || !_looping)
            {
                SetCurrent(_fallback, true);
            }
            Show();
        }

        private void Show()
        {
            if (_renderer == null || Current == null)
            {
                return;
            }
            var sprites = Current.Sprites;
            // Missing art leaves the renderer blank.
            _renderer.sprite = _frame < sprites.Count ? sprites[_frame] : null;
            _renderer.flipX = _flip;
        }
    }
}
