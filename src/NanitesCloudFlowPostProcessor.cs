/*
 * Runs after a flow step to mind-control enemies standing in nanite clouds. The routine visits
 * every pooled cloud in turn. It focuses the flow on each enemy found on a cloud's origin node
 * that lacks the mind-control status, then waits for the path post-processor to apply mind control
 * to it.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
	[CreateAssetMenu(fileName = "NanitesCloudFlowPostProcessor",
		menuName = "ValleLia/TacticMap/FlowPostProcess/NanitesCloudFlowPostProcessor")]
	internal class NanitesCloudFlowPostProcessor : FlowPostProcessor {
		[SerializeField] TacticMapFlowManager _flow;
		[SerializeField] Status _mindControl;
		[SerializeField] NanitesCloudPathPostProcessor _pathPostProcessor;

		protected override bool PostProcess(out IEnumerator postProcess) {
			postProcess = Run();
			return true;
		}

		IEnumerator Run() {
			// The pooled cloud list is released only when the routine finishes, so it stays valid
			// across the yields.
			using (_flow.TacticMap.PoolPropModules(out List<NanitesCloud> clouds)) {
				foreach (NanitesCloud nanite in clouds) {
					if (_flow.TacticMap.TryFindEnemyOnNode(nanite.Origin, out CharacterInstance enemy) &&
					    enemy.HasStatus(_mindControl) == false) {
						yield return _flow.FocusUnit(enemy);
						yield return _pathPostProcessor.ApplyMindControl(nanite, enemy);
					}
				}
			}
		}
	}
}
