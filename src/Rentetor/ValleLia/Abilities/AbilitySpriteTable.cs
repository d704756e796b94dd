/*
 * Feeds the generic sprite table its lookup: serialized ability and sprite pairs form a
 * dictionary, which the base reads through the Dictionary override.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Maps each ability to its icon.
    /// </summary>
    [CreateAssetMenu(fileName = "AbilitySpriteTable", menuName = "ValleLia/Abilities/AbilitySpriteTable")]
    public class AbilitySpriteTable : SpriteTable<Ability>
    {
        [Serializable] private class AbilitySpritePair : Pair<Ability, Sprite> { }
        /// <summary>
        /// The third type argument names the pair class that the dictionary serializes its entries
        /// as.
        /// </summary>
        [Serializable] private class SerializedAbilitySpriteDictionary : SerializedDictionary<Ability, Sprite, AbilitySpritePair> { }

        [SerializeField] private SerializedAbilitySpriteDictionary _entries = new SerializedAbilitySpriteDictionary();

        protected override IDictionary<Ability, Sprite> Dictionary => _entries;
    }
}
