/*
 * Per-boss override table read by BossDifficultyTable.PoolModifiers: it holds
 * BossDifficultyTable.Settings per difficulty and an OverrideType deciding whether they add to or
 * replace the base modifiers.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
	[CreateAssetMenu(fileName = "BossDifficultyTable",
		menuName = "ValleLia/Difficulty/BossDifficultyTable")]
	public class BossSheetDifficultyTable : DifficultyTable<BossDifficultyTable.Settings>
	{
		[SerializeField] private EnemySheetDifficultyTable.EOverrideType _overrideType;

		public EnemySheetDifficultyTable.EOverrideType OverrideType => _overrideType;
		
        /// <summary>
        /// Exposes the inherited TryGetSettings so BossDifficultyTable can read this table's entry.
        /// </summary>
        public bool GetSettings(out BossDifficultyTable.Settings settings) => TryGetSettings(out settings);
        
        /// <summary>
        /// Rebuilds the settings list with one fresh entry per given setting, copying only its
        /// difficulty, so the region modifiers keep their defaults; then marks the asset dirty with
        /// a forced save.
        /// </summary>
        public void SetUp(DifficultySettingReference current, List<BossDifficultyTable.Settings> settings)
        {
	        _currentDifficulty = current;
	        _settings = new List<BossDifficultyTable.Settings>(settings.Count);
	        foreach (var setting in settings)
	        {
		        _settings.Add(new BossDifficultyTable.Settings { difficulty = setting.difficulty, });
	        }
	        this.RentetorSetDirty(forceSave:true);
        }
	}
}
