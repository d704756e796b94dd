/*
 * At the start of a new turn, goes through the player units in party order. For each unit it tries
 * to clear the surge, then waits for that unit's start-of-turn dash before moving on.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "ClearSurgeFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ClearSurgeFlowPostProcessor")]
    class ClearSurgeFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private ApplyAdrenaline _applyAdrenaline;

        protected override bool PostProcess(out IEnumerator postProcess) {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess() {
            foreach (var unit in _playerParty.Instances) {
                // The clear call runs synchronously; only the dash routine is awaited, so dashes
                // never overlap.
                _applyAdrenaline.NewTurnTryClearSurge(unit);
                yield return _applyAdrenaline.NewTurnStartDash(unit);
            }
        }
    }
}
