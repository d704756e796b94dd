/*
 * Holds the configuration for the special-action banner: portrait and background sprites for each
 * character, and frame animations chosen by weapon system. A character sheet selects its portrait
 * entry, and that entry's weapon system selects the weapon, portrait-mask and additional
 * animations. Every lookup falls back to the first list entry when nothing matches. The additional
 * layer is the exception and falls back to an empty animation.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    internal class SaUiAnim
    {
        [SerializeField]
        private List<AssetReferenceAtlasedSprite> spritesRef;
        [SerializeField]
        private int _delayInFrames;
        /// <summary>
        /// The frame length counts the leading delay, and a negative delay adds nothing. Five
        /// sprites after a delay of 3 give 8.
        /// </summary>
        public int Count => spritesRef.SafeCount() + Mathf.Max(0, _delayInFrames);

        public AssetReferenceAtlasedSprite Get(int frame)
        {
            // The frame index is moved back by the delay. With a delay of 3, frames 0 to 2 ask for
            // indices -3 to -1, which lie outside the list, and frame 3 returns the first sprite.
            frame = _delayInFrames > 0 ? frame - _delayInFrames : frame;
            return spritesRef.SafeGetWithDefault(frame);
        }
    }

    [CreateAssetMenu(fileName = "SpecialActionUiAnimationConfigTable", menuName = "ValleLia/TacticMap/SpecialActions/SpecialActionUiAnimationConfigTable")]
    internal class SpecialActionUiAnimationConfigTable : RentetorScriptableObject
    {
        [SerializeField]
        private SaUiAnim _bannerAnim;

        [SerializeField]
        private List<WeaponSystemAnim> _additionalAnim;

        [SerializeField]
        private List<WeaponSystemAnim> _portraitMaskAnim;

        [SerializeField]
        private List<CharacterPortrait> _portraits;

        [SerializeField]
        private List<CharacterPortrait> _backgrounds;

        [SerializeField]
        private List<WeaponSystemAnim> _weaponSystemAnims;

        private SaUiAnim _empty;
        /// <summary>
        /// A shared animation with no sprites configured, created on first use and returned for
        /// unmatched additional layers.
        /// </summary>
        private SaUiAnim empty => _empty ??= new();

        internal SaUiAnim BannerAnim => _bannerAnim;

        /// <summary>
        /// Position and rotation are added to a rect's saved values, while scale multiplies its x
        /// and y.
        /// </summary>
        [Serializable]
        public class TransformationOffset
        {
            public Vector2 position;
            public Vector3 rotation;
            public Vector2 scale;
        }

        [Serializable]
        public class SpriteConfig
        {
            public AssetReferenceAtlasedSprite spriteRef;
            public WeaponSystem system;
            public TransformationOffset offset;
            public Color color = Color.white;
        }

        [Serializable]
        private class CharacterPortrait : Pair<CharacterSheet, SpriteConfig>
        {

        }

        [Serializable]
        private class WeaponSystemAnim : Pair<WeaponSystemHandle, SaUiAnim>
        {

        }

        internal SpriteConfig GetPortrait(CharacterSheet sheet)
        {
            return GetSpriteList(_portraits, sheet);
        }

        internal SpriteConfig GetBackground(CharacterSheet sheet)
        {
            return GetSpriteList(_backgrounds, sheet);
        }

        internal SaUiAnim GetWeaponAnim(CharacterSheet sheet)
        {
            WeaponSystem system = GetSystem(sheet);
            return GetSaUIAnimList(_weaponSystemAnims, system);
        }

        internal SaUiAnim GetWeaponMask(CharacterSheet sheet)
        {
            WeaponSystem system = GetSystem(sheet);
            return GetSaUIAnimList(_portraitMaskAnim, system);
        }

        internal SaUiAnim GetAdditional(CharacterSheet sheet)
        {
            WeaponSystem system = GetSystem(sheet);
            return GetSaUIAnimList(_additionalAnim, system, true);
        }

        /// <summary>
        /// The weapon system comes from the character's portrait entry, not from any weapon. When
        /// the sheet has no entry, the first portrait's system is used instead.
        /// </summary>
        private WeaponSystem GetSystem(CharacterSheet sheet)
        {
            foreach (CharacterPortrait portrait in _portraits)
            {
                if (portrait.Key == sheet)
                {
                    return portrait.Value.system;
                }
            }

            return _portraits.SafeGet(0)?.Value?.system;
        }

        private SaUiAnim GetSaUIAnimList(List<WeaponSystemAnim> list, WeaponSystem system, bool returnEmpty = false)
        {
            if (system.IsNotNull())
            {
                foreach (WeaponSystemAnim element in list)
                {
                    // Matching compares the handle's Id with the system's UniqueId; a null system
                    // goes straight to the fallback.
                    if (element.Key.Id == system.UniqueId)
                    {
                        return element.Value;
                    }
                }
            }

            if(returnEmpty)
            {
                return empty;
            }

            return list.SafeGet(0)?.Value;
        }

        /// <summary>
        /// A null sheet and an unmatched sheet both give the first entry's value.
        /// </summary>
        private SpriteConfig GetSpriteList(List<CharacterPortrait> list, CharacterSheet sheet)
        {
            if (sheet != null)
            {
                foreach (CharacterPortrait element in list)
                {
                    if (element.Key == sheet)
                    {
                        return element.Value;
                    }
                }
            }

            return list.SafeGet(0)?.Value;
        }
    }
}
