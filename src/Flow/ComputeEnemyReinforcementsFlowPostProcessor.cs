/*
 * Works out where enemy reinforcements will appear next turn. The coroutine asks the tactic map
 * for pooled exits, using the shared context's SpawnsNextTurn count. It stores those exits back
 * into that context. The pooled collection is released when the using block ends, and the routine
 * then finishes without yielding a frame.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "ComputeEnemyReinforcementsFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ComputeEnemyReinforcementsFlowPostProcessor")]
    class ComputeEnemyReinforcementsFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private EnemyReinforcementsContextReference _enemyReinforcementsContext;
        
        public int SpawnsForNextTurn { get; private set; }

        protected override bool PostProcess(out IEnumerator postProcess) {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess() {
            using (_flow.TacticMap.PoolEnemyReinforcements(_enemyReinforcementsContext.Object.SpawnsNextTurn, out var exits)) {
                // SetData runs inside the using block, so the exits are handed over before the
                // pool is released.
                _enemyReinforcementsContext.Object.SetData(exits);
            }
            
            yield break;
        }
    }
}
