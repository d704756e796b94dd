using Rentetor.Tools.Generic;
using Rentetor.Tools.Localization;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// A playable or enemy character: its localized name, the prefix of its animation tables, its portrait and
    /// in-game placeholder sprites, and the base value of each of its characteristics. The asset name is its id.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterSheet", menuName = "ValleLia/Characters/CharacterSheet")]
    public class CharacterSheet : RentetorScriptableObject
    {
        [SerializeField] private LocalizedStringHandler _displayName = new LocalizedStringHandler();
        [SerializeField] private string _prefix;
        [SerializeField] private AssetReferenceAtlasedSprite _portraitRef = new AssetReferenceAtlasedSprite();
        [SerializeField] private AssetReferenceAtlasedSprite _inGamePlaceholderRef = new AssetReferenceAtlasedSprite();
        [SerializeField] private SerializedDictionary<Characteristic, int> _characteristics =
            new SerializedDictionary<Characteristic, int>();

        public string UniqueId => name;

        /// <summary>
        /// The asset name up to its first dot ("Marco.v2" shows "Marco").
        /// </summary>
        public string DisplayName => name.Split('.')[0];

        public LocalizedStringHandler LocalizedDisplayName => _displayName;

        /// <summary>
        /// The key of the name's entry in the string table; the display name when the sheet has no localized name.
        /// </summary>
        public string NameKey => _displayName.IsEmpty ? DisplayName : _displayName.GetKey();

        /// <summary>
        /// Start of the names of the character's animation tables ("Marco" gives "MarcoBody", ...).
        /// </summary>
        public string Prefix => _prefix;

        public AssetReferenceAtlasedSprite PortraitRef => _portraitRef;

        public AssetReferenceAtlasedSprite InGamePlaceholderRef => _inGamePlaceholderRef;

        /// <summary>
        /// The sheet's base value of the characteristic (0 when it gives none) with the modifiers applied.
        /// </summary>
        public int GetValue(Characteristic characteristic, Modifiers modifiers = null)
        {
            _characteristics.TryGetValue(characteristic, out int value);
            return modifiers == null ? value : modifiers.GetModifiedValue(characteristic, value);
        }
    }
}
