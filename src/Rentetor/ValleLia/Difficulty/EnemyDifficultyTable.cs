/*
 * Resolves the abilities and stat modifiers an enemy gets at the current difficulty. PoolAbilities
 * and PoolModifiers both take this table's settings as a base, then look up an override table
 * keyed by the enemy's sheet for the given level: Additive appends to the base, Override replaces
 * it, and Ignore or a missing entry leaves the base as is. Results come from pools and are handed
 * to the caller.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
	[CreateAssetMenu(fileName = "EnemyDifficultyTable", 
		menuName = "ValleLia/Difficulty/EnemyDifficultyTable")]
	public class EnemyDifficultyTable : DifficultyTable<EnemyDifficultyTable.Settings>
	{
		[Space(10.0f), Header("Overrides")]
		[SerializeField] private string _overridesFolder = null;
		[SerializeField] private SerializedEnemyTableDictionary _entries;

        /// <summary>
        /// The returned PoolableList owns the list written to abilities, so disposing it gives that
        /// list back to the pool. Additive uses AddRange, so an ability present in both the base
        /// and the override appears twice.
        /// </summary>
        public PoolableList<Ability> PoolAbilities(EnemySheet enemy, int level, out List<Ability> abilities)
        {
            var pooled = PoolableList<Ability>.Pool(out abilities);
            if (TryGetSettings(out var settings))
            {
                abilities.Synchronize(settings.abilities);
            }
            if (TryGetSettings(enemy, level, out var overrides, out var overrideType))
            {
                switch (overrideType)
                {
                    case EnemySheetDifficultyTable.EOverrideType.Additive:
                        abilities.AddRange(overrides.abilities);
                        break;
                    case EnemySheetDifficultyTable.EOverrideType.Override:
                        abilities.Synchronize(overrides.abilities);
                        break;
                }
            }
            return pooled;
        }

		/// <summary>
		/// Same layering as PoolAbilities applied to Modifiers; Override clears what the base
		/// settings added before adding the override's.
		/// </summary>
		public Modifiers PoolModifiers(EnemySheet enemy, int level)
		{
			Modifiers modifiers = Modifiers.Pool();
			if (TryGetSettings(out var settings))
			{
				modifiers.Add(settings.modifiers);
			}
			if (TryGetSettings(enemy, level, out var overrides, out var overrideType))
			{
				switch (overrideType)
				{
					case EnemySheetDifficultyTable.EOverrideType.Additive:
						modifiers.Add(overrides.modifiers);
						break;
					case EnemySheetDifficultyTable.EOverrideType.Override:
						modifiers.Clear();
						modifiers.Add(overrides.modifiers);
						break;
				}
			}
			return modifiers;
		}
		
		/// <summary>
		/// Overrides are keyed by the sheet enemy.GetSheet returns for that level, so each level
		/// can have its own entry. With no entry it reports Additive, null settings and false; with
		/// one, overrideType is set and the result is whatever the entry's GetSettings returns.
		/// </summary>
		private bool TryGetSettings(EnemySheet enemy, int level, out Settings settings, out EnemySheetDifficultyTable.EOverrideType overrideType)
		{
			CharacterSheet key = enemy.GetSheet(level);
			if (_entries.TryGetValue(key, out EnemySheetDifficultyTable entry))
			{
				overrideType = entry.OverrideType;
				return entry.GetSettings(out settings);
			}
			overrideType = EnemySheetDifficultyTable.EOverrideType.Additive;
			settings = null;
			return false;
		}

		[System.Serializable]
		public class Settings : GameplayDifficultySettings
		{
			public List<Ability> abilities;
			public Modifiers modifiers;
		}

		[System.Serializable]
		private class EnemyTable : Pair<CharacterSheet, EnemySheetDifficultyTable> { }
		
		[System.Serializable]
		private class SerializedEnemyTableDictionary : SerializedDictionary<CharacterSheet, EnemySheetDifficultyTable, EnemyTable> { }
    }
}
