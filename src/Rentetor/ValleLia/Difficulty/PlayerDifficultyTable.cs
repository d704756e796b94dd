/*
 * Difficulty settings for the player's side: extra abilities and modifiers on special action
 * costs, both read from the settings the inherited TryGetSettings returns.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
    [CreateAssetMenu(fileName = "PlayerDifficultyTable",
        menuName = "ValleLia/Difficulty/PlayerDifficultyTable")]
    public class PlayerDifficultyTable : DifficultyTable<PlayerDifficultyTable.Settings>
    {
        /// <summary>
        /// Hands out the settings' own list as read-only, with no copy; use PoolAbilities for a
        /// list that can be edited.
        /// </summary>
        public bool TryGetAbilities(out IReadOnlyList<Ability> abilities)
        {
            if (TryGetSettings(out var settings))
            {
                abilities = settings.abilities;
                return true;
            }
            abilities = null;
            return false;
        }

        /// <summary>
        /// Unlike TryGetAbilities, this fills a pooled list owned by the returned handle, so it can
        /// be changed; with no settings nothing is added.
        /// </summary>
        public PoolableList<Ability> PoolAbilities(out List<Ability> abilities)
        {
            var pooled = PoolableList<Ability>.Pool(out abilities);
            if (TryGetSettings(out var settings))
            {
                abilities.Synchronize(settings.abilities);
            }
            return pooled;
        }

        /// <summary>
        /// Runs the cost through the configured modifiers; with no settings the cost comes back
        /// unchanged.
        /// </summary>
        public int GetModifiedCost(int specialActionCost)
        {
            if (TryGetSettings(out var settings))
            {
                specialActionCost = settings.specialActionCostModifiers.GetModifiedValue(specialActionCost);
            }
            return specialActionCost;
        }
        
        [System.Serializable]
        public class Settings : GameplayDifficultySettings
        {
            public ModifierImplementation specialActionCostModifiers;
            public List<Ability> abilities;
        }
    }
}
