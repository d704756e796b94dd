/*
 * Advances each delayed vehicle invocation stored on the tactic map and tries to spawn it.
 * PostProcess reports work only when the list holds entries. The coroutine then handles the
 * entries one at a time from the last to the first.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "DelayedVehicleInvocationFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/DelayedVehicleInvocationFlowPostProcessor")]
    internal class DelayedVehicleInvocationFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField]
        private TacticMapFlowManager _flow;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            var invocations = _flow.TacticMap.DelayedVehicles;
            // IsNullOrEmpty treats a missing list the same as an empty one.
            var any = !invocations.IsNullOrEmpty();
            postProcess = null;
            if (any)
            {
                postProcess = PostProcess(invocations);
            }

            return any;
        }

        private IEnumerator PostProcess(List<DelayedVehicleInvocation> invocations)
        {
            // parse backwards so we don't have issue while removing elements
            for (int i = invocations.Count - 1; i >= 0; i--)
            {
                var invocation = invocations[i];

                // The timer is decreased with the flow camera before the spawn attempt. Each
                // invocation finishes both steps before the next one starts.
                yield return invocation.DecreaseTimer(_flow.Camera);
                yield return invocation.TrySpawn(_flow.TacticMap);
            }
        }
    }
}
