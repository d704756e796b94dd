/*
 * Plays a special-action banner animation for a unit on its own canvas, which is hidden at start
 * and between plays. Play looks up the unit's portrait, background and animated layers in a config
 * table. It loads the portrait and background asynchronously and shifts their rects by configured
 * offsets. It then steps the weapon, banner, portrait mask and additional layers one frame at a
 * time. Every Addressables handle goes into one list, released at the next Play, at Clear and on
 * disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap
{
    internal class SpecialActionUiAnimation : MonoBehaviour
    {
        [SerializeField]
        protected CharacterInstanceReference _selectedCharacter;

        [SerializeField]
        protected WeaponSheet _weaponSheet;

        private WaitForRentetorCoroutine _debug;

        [SerializeField]
        private SpecialActionUiAnimationConfigTable _configTable;

        [SerializeField]
        private Image _banner;

        [SerializeField]
        private Image _weapon;

        [SerializeField]
        private Image _portrait;

        [SerializeField]
        private Image _portraitMask;

        [SerializeField]
        private Image _additional;

        [SerializeField]
        private Image _background;

        [NonSerialized]
        private Canvas _canvas;
        [NonSerialized]
        private RectStorage _portraitRectStorage;
        [NonSerialized]
        private RectStorage _backgroundRectStorage;

        /// <summary>
        /// Starts the test playback with the selected character and the set weapon sheet, but only
        /// when no earlier playback is still running.
        /// </summary>
        private void PreviewSpecialAction()
        {
            if (_debug.IsNullOrStopped())
            {
                _debug = CoroutineHelper.StartCoroutine(Preview());
            }
        }

        private IEnumerator Preview()
        {
            yield return Play(_selectedCharacter.Object, _weaponSheet);
        }

        private RectStorage PortraitRectStorage => _portraitRectStorage ??= new();
        private RectStorage BackgroundRectStorage => _backgroundRectStorage ??= new();


        /// <summary>
        /// Holds a rect's position, rotation and scale. Set also keeps a private copy, and Reset
        /// writes that copy back into the public fields, undoing any edits made since.
        /// </summary>
        public class RectStorage
        {
            public Vector2 position;
            public Vector3 rotation;
            public Vector3 scale;

            private Vector2 _storagePosition;
            private Vector3 _storageRotation;
            private Vector3 _storageScale;

            public void Set(Vector2 position, Vector3 rotation, Vector3 scale)
            {
                this.position = position;
                this.rotation = rotation;
                this.scale = scale;

                Storage(position, rotation, scale);
            }

            private void Storage(Vector2 position, Vector3 rotation, Vector3 scale)
            {
                _storagePosition = position;
                _storageRotation = rotation;
                _storageScale = scale;
            }

            public void Reset()
            {
                position = _storagePosition;
                rotation = _storageRotation;
                scale = _storageScale;
            }
        }

        /// <summary>
        /// The weapon sheet is null when the unit has no equipped weapon; the action argument has
        /// no effect on what plays.
        /// </summary>
        internal IEnumerator Run(CharacterInstance unit, SpecialActionProxy action)
        {
            WeaponSheet weapon = unit.EquippedWeapon.Safe()?.Sheet;

            return Play(unit, weapon);
        }

        /// <summary>
        /// The canvas starts hidden; Play enables it and Clear disables it.
        /// </summary>
        private void Start()
        {
            SetCanvasState(false);
        }

        private void OnDisable()
        {
            ReleaseSprites();
        }

        private void ReleaseSprites()
        {
            foreach (var op in _spritesLoadOperation)
            {
                Addressables.Release(op);
            }
            _spritesLoadOperation.Clear();
        }

        /// <summary>
        /// The Canvas component is looked up once and then cached.
        /// </summary>
        public Canvas GetCanvas()
        {
            if(_canvas == null)
            {
                _canvas = GetComponent<Canvas>();
            }

            return _canvas;
        }

        private void SetCanvasState(bool enabled)
        {
            GetCanvas().enabled = enabled;
        }
        /// <summary>
        /// Holds each sprite handle loaded by Play and SetFrame, so ReleaseSprites can release all
        /// of them together.
        /// </summary>
        List<AsyncOperationHandle<Sprite>> _spritesLoadOperation = new();
        private IEnumerator Play(CharacterInstance unit, WeaponSheet weapon)
        {
            // Handles from an earlier play are released before new ones load.
            ReleaseSprites();
            SetCanvasState(true);
            CharacterSheet sheet = unit.Sheet;

            SpecialActionUiAnimationConfigTable.SpriteConfig portrait = _configTable.GetPortrait(sheet);
            SpecialActionUiAnimationConfigTable.SpriteConfig background = _configTable.GetBackground(sheet);
            SaUiAnim weaponAnim = _configTable.GetWeaponAnim(sheet);
            SaUiAnim portraitMaskAnim = _configTable.GetWeaponMask(sheet);
            SaUiAnim additionalAnim = _configTable.GetAdditional(sheet);
            SaUiAnim bannerAnim = _configTable.BannerAnim;

            // The play lasts as long as the longest of the four animated layers, delays included.
            // A 10-frame banner and a weapon layer of 8 sprites after a 4-frame delay give 12
            // frames. Portrait and background are static and do not count.
            int frames = Mathf.Max(bannerAnim.Count, weaponAnim.Count, portraitMaskAnim.Count, additionalAnim.Count);

            // An invalid key clears the image instead of loading; otherwise the coroutine waits
            // for the load before setting the sprite.
            if (portrait.spriteRef.RuntimeKeyIsValid())
            {
                AsyncOperationHandle<Sprite> portaitLoadOperation = Addressables.LoadAssetAsync<Sprite>(portrait.spriteRef.RuntimeKey);
                _spritesLoadOperation.Add(portaitLoadOperation);
                yield return portaitLoadOperation;
                _portrait.SafeSetSprite(portaitLoadOperation.Result);
            }
            else
            {
                _portrait.SafeSetSprite(null);
            }

            _portrait.SafeSetColor(portrait.color);

            if (background.spriteRef.RuntimeKeyIsValid())
            {
                AsyncOperationHandle<Sprite> portaitLoadOperation = Addressables.LoadAssetAsync<Sprite>(background.spriteRef.RuntimeKey);
                _spritesLoadOperation.Add(portaitLoadOperation);
                yield return portaitLoadOperation;
                _background.SafeSetSprite(portaitLoadOperation.Result);
            }
            else
            {
                _background.SafeSetSprite(null);
            }

            _background.SafeSetColor(background.color);

            // Offsets apply only after both loads, each starting from the rect's current values,
            // which are saved for Clear to restore.
            SetOffset(_portrait.rectTransform, portrait, PortraitRectStorage);
            SetOffset(_background.rectTransform, background, BackgroundRectStorage);

            for (int i = 0; i < frames; i++)
            {
                SetFrame(i, _weapon, weaponAnim);
                SetFrame(i, _banner, bannerAnim);
                SetFrame(i, _portraitMask, portraitMaskAnim);
                SetFrame(i, _additional, additionalAnim);

                yield return Tick.WaitForFrames(1);
            }

            Clear();
        }

        private void SetFrame(int frame, Image image, SaUiAnim anim)
        {
            // Frame sprites load synchronously so they show in this same frame; a null or invalid
            // reference clears the image.
            AssetReferenceAtlasedSprite spriteRef = anim.Get(frame);

            if (spriteRef != null && spriteRef.RuntimeKeyIsValid())
            {
                AsyncOperationHandle<Sprite> spriteLoadHandle = Addressables.LoadAssetAsync<Sprite>(spriteRef.RuntimeKey);
                _spritesLoadOperation.Add(spriteLoadHandle);

                spriteLoadHandle.WaitForCompletion();
                image.SafeSetSpriteOrClear(spriteLoadHandle.Result);
                return;
            }

            image.SafeSetSpriteOrClear(null);
        }

        private void Clear()
        {
            // The portrait and background sprites stay set, but their rects go back to the values
            // saved before the offsets.
            ReleaseSprites();
            _banner.SafeSetSpriteOrClear(null);
            _portraitMask.SafeSetSpriteOrClear(null);
            _additional.SafeSetSpriteOrClear(null);
            _weapon.SafeSetSpriteOrClear(null);

            ResetRect(_portrait.rectTransform, PortraitRectStorage);
            ResetRect(_background.rectTransform, BackgroundRectStorage);

            SetCanvasState(false);
        }

        private void ResetRect(RectTransform rectTransform, RectStorage storage)
        {
            storage.Reset();
            SetTransformation(rectTransform, storage);
        }

        /// <summary>
        /// The current rect is saved and then shifted. Position (10, 0) with offset (5, 5) becomes
        /// (15, 5), rotations add as Euler angles, and scale (1, 1) with offset (2, 0.5) becomes
        /// (2, 0.5, 1); z scale is always set to 1.
        /// </summary>
        private void SetOffset(RectTransform rectTransform, SpecialActionUiAnimationConfigTable.SpriteConfig sprite, RectStorage rectStorage)
        {
            rectStorage.Set(rectTransform.anchoredPosition, rectTransform.localRotation.eulerAngles, rectTransform.localScale);

            Vector2 newPos = rectStorage.position + sprite.offset.position;
            Vector3 newRotation = rectStorage.rotation + sprite.offset.rotation;
            Vector3 newScale = new(rectStorage.scale.x * sprite.offset.scale.x, rectStorage.scale.y * sprite.offset.scale.y, 1);

            SetTransformation(rectTransform, newPos, newRotation, newScale);
        }

        private void SetTransformation(RectTransform rectTransform, RectStorage storage)
        {
            rectTransform.anchoredPosition = storage.position;
            rectTransform.localRotation = Quaternion.Euler(storage.rotation);
            rectTransform.localScale = storage.scale;
        }

        private void SetTransformation(RectTransform rectTransform, Vector2 position, Vector3 rotation, Vector3 scale)
        {
            rectTransform.anchoredPosition = position;
            rectTransform.localRotation = Quaternion.Euler(rotation);
            rectTransform.localScale = scale;
        }
    }
}
