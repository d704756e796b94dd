/*
 * At the end of the player turn, runs the barricade adrenaline check for each player unit.
 * PostProcess(out) always returns the coroutine. The coroutine passes the configured ability and
 * surge threshold, and waits for each unit's check before moving to the next.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "BarricadeSurgeFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/BarricadeSurgeFlowPostProcessor")]
    class BarricadeSurgeFlowPostProcessor : FlowPostProcessor {
        // data
        [SerializeField] private int _surgeTreshhold = 2;

        // Store var
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private ApplyAdrenaline _applyAdrenaline;
        [SerializeField] private Ability _ability;

        protected override bool PostProcess(out IEnumerator postProcess) {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess() {
            // Units are handled in party order, so their results play one after another rather
            // than overlapping.
            foreach (var unit in _playerParty.Instances) {
                yield return _applyAdrenaline.PlayerTurnEndBarricade(unit, _ability, _surgeTreshhold);
            }
        }
    }
}
