/*
 * Asset that drives the synchronization portrait. It maps character sheets to per-layer portrait
 * configs, each with a sprite, a tint and a rect per side. It also maps each side to a list of
 * mask animation frames and holds the frame delay before the portrait shows. Views read it at play
 * time, and SynchronizationRectTransform can write edited rects back into it.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Values;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "SynchronizationPortraitConfigTable", menuName = "ValleLia/TacticMap/Attack/SynchronizationPortraitConfigTable")]
    class SynchronizationPortraitConfigTable : RentetorScriptableObject
    {
        /// <summary>
        /// SynchronizationPortraitView reveals the portrait when its frame loop reaches this index.
        /// For example, with 3 the first three mask frames play before the portrait shows.
        /// </summary>
        internal int DelayBeforePortrait => _delayBeforePortait;

        #region serializedField

        [SerializeField] int _delayBeforePortait = 3;

        #endregion

        /// <summary>
        /// Linear search in which the first entry with this side wins. When no entry matches, it
        /// returns null, because MaskAnim is a class.
        /// </summary>
        internal MaskAnim GetMask(SynchronizationSide side)
        {
            foreach (var pair in _maskAnim)
            {
                if(pair.side == side) return pair;
            }

            return default;
        }

        /// <summary>
        /// A null sheet, or a sheet with no entry, falls back to the first portrait entry, so the
        /// order of _portraits matters. If that first entry is unavailable, the result is null.
        /// </summary>
        internal Config GetConfig(CharacterSheet sheet)
        {
            if (sheet != null)
            {
                foreach (var pair in _portraits)
                {
                    if (pair.Key == sheet)
                    {
                        return pair.Value;
                    }
                }
            }
            
            return _portraits.SafeGet(0)?.Value;
        }
        
        
        #region subDataStructure

        [System.Serializable]
        public class SideRectTransformPair : Pair<SynchronizationSide, RectTransformData> { }

        [System.Serializable]
        public class SpriteConfigLayerPair : Pair<SynchronizationLayer, SpriteConfig> { }

        [System.Serializable]
        public class SideRectTransformDictionary : SerializedDictionary<SynchronizationSide, RectTransformData, SideRectTransformPair>
        {
        }

        [System.Serializable]
        public class SpriteConfigLayerDictionary : SerializedDictionary<SynchronizationLayer, SpriteConfig, SpriteConfigLayerPair>
        {
        }

        [System.Serializable]
        public class SpriteConfig
        {
            public UnityEngine.AddressableAssets.AssetReferenceAtlasedSprite SpriteRef;
            public Color Color = UnityEngine.Color.white;
            public SideRectTransformDictionary Sides;

            /// <summary>
            /// Stores the rect under the given side. SynchronizationRectTransform.UpdateRectData
            /// calls this to save an edited layout into the asset.
            /// </summary>
            internal void Set(RectTransformData rect, SynchronizationSide side)
            {
                Sides[side] = rect;
            }
        }

        [System.Serializable]
        public class Config
        {
            public SpriteConfigLayerDictionary Layers;
        }

        #endregion

        #region private

        /// <summary>
        /// Index 0 serves as the default for any sheet that has no entry.
        /// </summary>
        [SerializeField] List<CharacterConfig> _portraits;
        [SerializeField] List<MaskAnim> _maskAnim;

        [System.Serializable]
        class CharacterConfig : Pair<CharacterSheet, Config>
        {
        }

        [System.Serializable]
        internal class MaskAnim
        {
            /// <summary>
            /// Sides are matched against SynchronizationSide assets with ==.
            /// </summary>
            public SynchronizationSide side;
            public List<UnityEngine.AddressableAssets.AssetReferenceAtlasedSprite> spritesRefs;
        }

        #endregion
    }
}
