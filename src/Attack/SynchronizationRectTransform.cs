/*
 * Applies one layer of a character's portrait config to a UI element. It positions the
 * RectTransform from the data stored for its side and loads the layer's sprite and tint. Set must
 * run before UpdateRectData, because UpdateRectData writes the current rect back to the remembered
 * sheet's config in the table.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    class SynchronizationRectTransform : MonoBehaviour
    {
        [SerializeField] SynchronizationLayer _layer;
        [SerializeField] SynchronizationSide _side;
        [SerializeField] RectTransform _rectTransform;
        [SerializeField] SynchronizationPortraitConfigTable _table;

        [SerializeField] Image _image;

        private CharacterSheet _sheet;
        /// <summary>
        /// Tracks whether _spriteLoadOperation holds a handle this component must release. The
        /// handle is a struct, so this flag stands in for a null check.
        /// </summary>
        bool _hasSpriteLoadOperation;
        AsyncOperationHandle<Sprite> _spriteLoadOperation;
        /// <summary>
        /// Does nothing unless a handle is held. When one is, it clears the image to no sprite with
        /// a white tint.
        /// </summary>
        void ReleaseSprite()
        {
            if (_hasSpriteLoadOperation)
            {
                _image.sprite = null;
                Addressables.Release(_spriteLoadOperation);
                _hasSpriteLoadOperation = false;
                Set(null, Color.white);
            }
        }

        void OnDisable()
        {
            ReleaseSprite();
        }

        internal void Set(CharacterSheet sheet)
        {
            _sheet = sheet;
            var config = _table.GetConfig(sheet);
            // config is null when the table has no portraits, and layoutSheet is null when the
            // layer is missing; in either case the previous sprite is released and nothing is applied.
            var layoutSheet = config == null ? null : config.Layers.SafeGetValue(_layer);
            if (layoutSheet == null)
            {
                ReleaseSprite();
                return;
            }
            
            var sideData = layoutSheet.Sides.SafeGetValue(_side); 
            // The rect is loaded before the old sprite is released, so the layout changes even
            // when the new layer has no valid sprite.
            _rectTransform.Load(sideData);

            // The old handle is released first so that assigning the new one does not lose it.
            ReleaseSprite();
            if (layoutSheet.SpriteRef.RuntimeKeyIsValid())
            {
                _spriteLoadOperation = Addressables.LoadAssetAsync<Sprite>(layoutSheet.SpriteRef.RuntimeKey);
                _hasSpriteLoadOperation = true;
                // WaitForCompletion blocks until the sprite has loaded, so it is in place when Set
                // returns.
                _spriteLoadOperation.WaitForCompletion();
                Set(_spriteLoadOperation.Result, layoutSheet.Color);
            }
        }

        /// <summary>
        /// If the remembered sheet has no entry, GetConfig falls back to the first portrait, and
        /// that entry is the one overwritten. A missing layer skips the write.
        /// </summary>
        internal void UpdateRectData()
        {
            if (GameObjectExtension.IsNotNull(_sheet))
            {
                var rect = _rectTransform.Serialize();
                _table.GetConfig(_sheet).Layers.SafeGetValue(_layer)?.Set(rect, _side);
            }
        }

        void Set(Sprite sprite, Color color)
        {
            _image.sprite = sprite;
            _image.color = color;
        }
    }
}
