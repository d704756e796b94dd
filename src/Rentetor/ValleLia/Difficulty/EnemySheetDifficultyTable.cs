/*
 * Per-enemy override table read by EnemyDifficultyTable: it stores EnemyDifficultyTable.Settings
 * per difficulty and the EOverrideType deciding how they combine with the base table. SetUp
 * reseeds its settings from a list, keeping only each entry's difficulty, and saves the asset.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
	[CreateAssetMenu(fileName = "EnemySheetDifficultyTable", 
		menuName = "ValleLia/Difficulty/EnemySheetDifficultyTable")]
	public class EnemySheetDifficultyTable : DifficultyTable<EnemyDifficultyTable.Settings>
	{
		/// <summary>
		/// Ignore has no case in the switches of EnemyDifficultyTable and BossDifficultyTable, so
		/// an entry marked Ignore leaves the base values unchanged.
		/// </summary>
		[System.Serializable]
		public enum EOverrideType
		{
			Additive,
			Override,
			Ignore,
		}
		
		[SerializeField] private EOverrideType _overrideType;

		public EOverrideType OverrideType => _overrideType;
		
        public bool GetSettings(out EnemyDifficultyTable.Settings settings) => TryGetSettings(out settings);
        
        /// <summary>
        /// Replaces every existing setting; abilities and modifiers of the new entries keep their
        /// defaults until edited.
        /// </summary>
        public void SetUp(DifficultySettingReference current, List<EnemyDifficultyTable.Settings> settings)
        {
	        _currentDifficulty = current;
	        _settings = new List<EnemyDifficultyTable.Settings>(settings.Count);
	        foreach (var setting in settings)
	        {
		        _settings.Add(new EnemyDifficultyTable.Settings { difficulty = setting.difficulty, });
	        }
	        this.RentetorSetDirty(forceSave:true);
        }
	}
}
