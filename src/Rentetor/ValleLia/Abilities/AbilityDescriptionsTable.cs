/*
 * Looks up an ability's description and type in two stages. Entries written in the asset come
 * first, then each descriptor is asked in list order, and the first one that answers wins. When
 * nobody answers, a description lookup returns false with null, and a type lookup returns an empty
 * type, so callers never get a null type. The table also formats a list of abilities as tooltip
 * links by filling the link template once per ability.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities.Descriptions;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Descriptions and types of the abilities: the ones written for an ability come first, then
    /// the first descriptor that knows the ability.
    /// </summary>
    [CreateAssetMenu(fileName = "AbilityDescriptionsTable", menuName = "ValleLia/Abilities/AbilityDescriptionsTable")]
    public class AbilityDescriptionsTable : RentetorScriptableObject
    {
        [Serializable]
        private class Entry
        {
            public AbilityDescription description;
            public AbilityType type;
        }

        [Serializable] private class AbilityEntry : Pair<Ability, Entry> { }
        [Serializable] private class SerializedAbilityEntryDictionary : SerializedDictionary<Ability, Entry, AbilityEntry> { }

        [SerializeField] private SerializedAbilityEntryDictionary _entries = new SerializedAbilityEntryDictionary();
        [SerializeField] private List<AbilityDescriptor> _descriptors = new List<AbilityDescriptor>();

        /// <summary>
        /// [ID] becomes the ability id, [NAME] its display name.
        /// </summary>
        [SerializeField, ContextualizedText] private string _linkFormat = "<link=\"[ID]\">[NAME]</link>";

        public bool TryGetDescription(Ability ability, out AbilityDescription description)
        {
            // A table entry counts only when its description text is non-empty, so an entry that
            // sets just a type still lets the descriptors describe the ability.
            if (ability != null && _entries.TryGetValue(ability, out var entry)
                && entry.description != null && !string.IsNullOrEmpty(entry.description.description))
            {
                description = entry.description;
                return true;
            }

            // A null ability also reaches the descriptors, which decide for themselves whether to
            // answer.
            foreach (var descriptor in _descriptors)
            {
                if (descriptor != null && descriptor.TryGetDescription(ability, out description))
                {
                    return true;
                }
            }

            description = null;
            return false;
        }

        /// <summary>
        /// Never null: an ability nobody describes gets an empty type.
        /// </summary>
        public AbilityType GetTypeDescription(Ability ability)
        {
            if (ability != null && _entries.TryGetValue(ability, out var entry) && entry.type != null)
            {
                return entry.type;
            }

            foreach (var descriptor in _descriptors)
            {
                // A descriptor that reports success but gives a null type is skipped, so the next
                // descriptor gets a chance.
                if (descriptor != null && descriptor.TryGetType(ability, out var type) && type != null)
                {
                    return type;
                }
            }

            // A new instance on each call, so a caller that edits it changes no other caller's
            // result.
            return new AbilityType(string.Empty, string.Empty);
        }

        /// <summary>
        /// The abilities' names as links to their tooltips, joined with the separator.
        /// </summary>
        public string Contextualize(List<Ability> abilities, string separator)
        {
            // The pooled list goes back to the pool when the using block ends, after string.Join
            // has built the result. Null abilities are skipped, so they leave no empty slot
            // between separators.
            using (PoolableList<string>.Pool(out var links))
            {
                foreach (var ability in abilities)
                {
                    if (ability != null)
                    {
                        links.Add(_linkFormat.Replace("[ID]", ability.UniqueId).Replace("[NAME]", ability.DisplayName));
                    }
                }

                return string.Join(separator, links);
            }
        }
    }
}
