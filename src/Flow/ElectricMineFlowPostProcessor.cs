/*
 * Explodes every land mine that is due to go off at turn start. PostProcess(out) only scans the
 * map's mines for at least one that will explode, and returns the coroutine if it finds one. The
 * coroutine scans the mines again and waits for each due mine's explosion in turn.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "ElectricMineFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ElectricMineFlowPostProcessor")]
    class ElectricMineFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private LandMinePathPostProcessor _minePathPostProcessor;

        protected override bool PostProcess(out IEnumerator postProcess) {
            using (_flow.TacticMap.PoolPropModules<LandMine>(out var mines)) {

                foreach (var mine in mines) {
                    if (!_minePathPostProcessor.WillExplodeTurnStart(_flow.TacticMap, mine)) 
                        continue;
                    
                    // Returning inside the using block still releases the pooled mine list.
                    postProcess = Mines();
                    return true;
                }
            }
            
            postProcess = null;
            return false;
        }

        private IEnumerator Mines() {
            // The coroutine pools its own list, because the one scanned in PostProcess was
            // released when that method returned.
            using (_flow.TacticMap.PoolPropModules<LandMine>(out var mines)) {
                foreach (var mine in mines) {
                    if (!_minePathPostProcessor.WillExplodeTurnStart(_flow.TacticMap, mine))
                        continue;
                    yield return _minePathPostProcessor.Explode(_flow.TacticMap, mine);
                }
            }
        }
    }
}
