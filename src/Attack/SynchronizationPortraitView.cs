/*
 * Plays one synchronization portrait. It steps through the mask sprite frames configured for its
 * side, one frame each, and reveals the portrait background at the configured delay frame. Finally
 * it clears the images and hides itself. Sprites are loaded through Addressables; each handle is
 * kept in a list and released when the animation ends or the component is disabled. Play stops any
 * animation already running before starting a new one.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Values;
using Graphic = UnityEngine.UI.Graphic;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    class SynchronizationPortraitView : MonoBehaviour
    {
        /// <summary>
        /// Handles are recorded as they are created so they can all be released together. The list
        /// is cleared after release so no handle is released twice.
        /// </summary>
        private List<AsyncOperationHandle<Sprite>> _spriteLoadOperations = new List<AsyncOperationHandle<Sprite>>();

        List<CharacterSheet> GetAllSheets() => _characters.GetValue;

        void Clear()
        {
            _portraitBackground.SafeSetSpriteOrClear(null);
            _maskImage.SafeSetSpriteOrClear(null);
            _maskBackground.SafeSetSpriteOrClear(null);
            _maskOutline.SafeSetSpriteOrClear(null);
        }

        void Preview()
        {
        }

        private WaitForRentetorCoroutine _routine;
        
        /// <summary>
        /// Restarts the animation. Handles loaded by a stopped run stay in the list until the next
        /// ReleaseSprites, at the end of a run or in OnDisable.
        /// </summary>
        public void Play(CharacterSheet sheet)
        {
            _routine.SafeStopIfRunning();
            _routine = CoroutineHelper.StartCoroutine(PlayAnim(sheet));
        }

        /// <summary>
        /// The view stays hidden until Play.
        /// </summary>
        void Start()
        {
            gameObject.SetActive(false);
            _maskBackground.gameObject.SetActive(false);
            _maskOutline.gameObject.SetActive(false);
        }

        /// <summary>
        /// PlayAnim's final SetActive(false) also triggers this, but by then the list is already
        /// empty.
        /// </summary>
        void OnDisable()
        {
            ReleaseSprites();
        }

        private void ReleaseSprites()
        {
            foreach (var spriteLoadOperation in _spriteLoadOperations)
            {
                Addressables.Release(spriteLoadOperation);
            }

            _spriteLoadOperations.Clear();
        }

        IEnumerator PlayAnim(CharacterSheet sheet)
        {
            gameObject.SetActive(true);
            _maskBackground.gameObject.SetActive(true);
            _maskOutline.gameObject.SetActive(true);

            var delay = _config.DelayBeforePortrait;
            var maskAnim = _config.GetMask(_maskSide);

            _portraitBackground.SafeSetAlpha(0);
            _maskImage.SafeSetSpriteOrClear(null);
            _maskBackground.SafeSetSpriteOrClear(null);
            _maskOutline.SafeSetSpriteOrClear(null);
            // Before the delay frame, the mask graphic itself is visible and the portrait
            // background is transparent.
            _mask.showMaskGraphic = true;

            // Each layer element positions itself and loads its own sprite for this character
            // before the frames start.
            foreach (var syncRectTransform in _syncRectTransforms)
            {
                syncRectTransform.Set(sheet);
            }

            // For example, with a delay of 3 and 8 frames, frames 0 to 2 show only the mask, and
            // frames 3 to 7 also show the opaque background. A delay at or past the frame count
            // never reveals the portrait.
            for (var i = 0; i < maskAnim.spritesRefs.Count; i++)
            {
                if (i == delay)
                {
                    _portraitBackground.SafeSetAlpha(1);

                    // At the reveal, the mask stops drawing its graphic, and the mask image keeps
                    // the smallest nonzero alpha instead of 0.
                    _mask.showMaskGraphic = false;
                    _maskImage.SafeSetAlpha(1f / 255);
                }

                var maskSpriteRef = maskAnim.spritesRefs[i];

                Sprite maskSprite = null;

                // An invalid key leaves the sprite null, so that frame clears all three images.
                if (maskSpriteRef.RuntimeKeyIsValid())
                {
                    var maskSpriteLoadOperation = Addressables.LoadAssetAsync<Sprite>(maskSpriteRef.RuntimeKey);
                    // The handle is added before the yield, so a run stopped mid-load still leaves
                    // it for release.
                    _spriteLoadOperations.Add(maskSpriteLoadOperation);
                    yield return maskSpriteLoadOperation;
                    maskSprite = maskSpriteLoadOperation.Result;
                }

                _maskImage.SafeSetSpriteOrClear(maskSprite);
                _maskBackground.SafeSetSpriteOrClear(maskSprite);
                _maskOutline.SafeSetSpriteOrClear(maskSprite);

                // Each frame is held for one rendered frame, plus any time spent waiting for its
                // load.
                yield return Tick.WaitForFrames(1);
            }

            // Releasing before the images are cleared is fine here because the clears below assign
            // null and do not use the sprites.
            ReleaseSprites();

            _maskImage.SafeSetSpriteOrClear(null);
            _maskBackground.SafeSetSpriteOrClear(null);
            _maskOutline.SafeSetSpriteOrClear(null);
            _portraitBackground.SafeSetAlpha(0);

            gameObject.SetActive(false);
            _maskBackground.gameObject.SetActive(false);
            _maskOutline.gameObject.SetActive(false);
        }
        
        #region serialized field

        /// <summary>
        /// Chooses which mask animation GetMask returns and is the only per-view setting for it.
        /// </summary>
        [SerializeField] SynchronizationSide _maskSide;
        [SerializeField] SynchronizationPortraitConfigTable _config;
        [SerializeField] List<SynchronizationRectTransform> _syncRectTransforms;
        [SerializeField, Range(0, 1)] float _previewRange;

        [SerializeField] CharacterList _characters;
        [SerializeField] CharacterSheet _previewSheet;

        [SerializeField] Mask _mask;
        [SerializeField] Image _maskImage;
        [SerializeField] Image _maskBackground;
        [SerializeField] Image _maskOutline;
        [SerializeField] Image _portraitBackground;
        #endregion
    }
}
