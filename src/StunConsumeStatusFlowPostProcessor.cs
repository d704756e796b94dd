/*
 * Counts down the stun status on every agent by one each time it runs. Agents that still carry the
 * status afterwards lose all attack and movement points. All work happens synchronously, so no
 * routine is returned.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
	[CreateAssetMenu(fileName = "StunConsumeStatusFlowPostProcessor",
		menuName = "ValleLia/TacticMap/FlowPostProcess/StunConsumeStatusFlowPostProcessor")]
	public class StunConsumeStatusFlowPostProcessor : FlowPostProcessor {
		[SerializeField] TacticMapFlowManager _flow;
		[SerializeField] Status _status;

		protected override bool PostProcess(out IEnumerator postProcess) {
			postProcess = null;
			foreach (CharacterInstance agent in _flow.TacticMap.Agents) {
				if (agent.TryGetStatus(_status, out int stun)) {
					stun -= 1;
					// A stun of 1 drops to 0 here, so the agent's action points are not zeroed
					// below.
					agent.OverrideLimitedTimeStatus(_status, stun);
					if (agent.HasStatus(_status)) {
						agent.SetAttackPoints(0);
						agent.SetMovementActionPoints(0);
					}
				}
			}

			// postProcess is never assigned a routine, so the method returns false.
			return postProcess != null;
		}
	}
}
