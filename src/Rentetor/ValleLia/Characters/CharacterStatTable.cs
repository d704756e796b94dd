using System.Collections.Generic;
using Rentetor.Tools.Stats;
using UnityEngine;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// The statistics (knock-outs, frags, ...) counted for each character, kept by the asset across missions.
    /// A statistic never counted reads 0.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterStatTable", menuName = "ValleLia/Characters/CharacterStatTable")]
    public class CharacterStatTable : RentetorScriptableObject
    {
        private readonly Dictionary<CharacterSheet, Dictionary<Statistic, int>> _stats =
            new Dictionary<CharacterSheet, Dictionary<Statistic, int>>();

        public void SetStat(CharacterSheet sheet, Statistic stat, int value)
        {
            if (!_stats.TryGetValue(sheet, out var stats))
            {
                stats = new Dictionary<Statistic, int>();
                _stats[sheet] = stats;
            }
            stats[stat] = value;
        }

        /// <summary>
        /// Adds the value to the character's statistic and returns the new total.
        /// </summary>
        public int AddStat(CharacterSheet sheet, Statistic stat, int value)
        {
            int total = GetStat(sheet, stat) + value;
            SetStat(sheet, stat, total);
            return total;
        }

        private int GetStat(CharacterSheet sheet, Statistic stat) =>
            _stats.TryGetValue(sheet, out var stats) && stats.TryGetValue(stat, out int value) ? value : 0;
    }
}
