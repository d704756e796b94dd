/*
 * Writes each player unit's tactic-map results into the character stat table. The death count
 * becomes the KO stat, the total frags become the frag stat, and the sync stat is set to zero. All
 * of this happens inside PostProcess(out), which returns false with no routine, so the flow has
 * nothing to wait on.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Stats;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "ComputeTacticMapCharacterStatsFlowProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ComputeTacticMapCharacterStatsFlowProcessor")]
    class ComputeTacticMapCharacterStatsFlowProcessor : FlowPostProcessor {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private UnitsTrackedData _unitTrackedData;
        [SerializeField] private CharacterStatTable _stats;
        [SerializeField] private Statistic _koStat;
        [SerializeField] private Statistic _syncStat;
        [SerializeField] private Statistic _fragStat;
        
        protected override bool PostProcess(out System.Collections.IEnumerator postProcess) {
            postProcess = null;
            foreach (var unit in _playerParty.AllInstances) {
                // Units that are null or have no sheet are skipped, because the stat table is
                // keyed by sheet.
                var sheet = unit.Safe()?.Sheet;
                if (sheet.IsNull()) continue;

                var ko = _unitTrackedData.GetDeathCount(unit);
                _stats.SetStat(sheet, _koStat,ko);

                var frags = _unitTrackedData.TotalFrags(unit);
                _stats.SetStat(sheet, _fragStat, frags);
        
                // The sync stat is written as a fixed 0 for every unit.
                var sync = 0;
                _stats.SetStat(sheet, _syncStat, sync);
            }

            return false;
        }
    }
}
