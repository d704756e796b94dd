/*
 * Groups several post-processors under one SkipTime run. It reports work if any child has some,
 * and its routine then asks each child again and yields each child routine it gets.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
	[CreateAssetMenu(fileName = "SkipFlowPostProcessor",
		menuName = "ValleLia/TacticMap/FlowPostProcess/SkipFlowPostProcessor")]
	internal class SkipFlowPostProcessor : FlowPostProcessor {
		[SerializeField] List<FlowPostProcessor> _processors;
		[SerializeField] SkipTime _skipTime;

		protected override bool PostProcess(out IEnumerator postProcess) {
			foreach (FlowPostProcessor processor in _processors) {
				if (processor.GetPostProcess(out IEnumerator routine)) {
					// The child routine found here is not used; PostProcess() asks each child
					// again when it runs.
					postProcess = Routine();
					return true;
				}
			}

			postProcess = null;
			return false;
		}

		IEnumerator Routine() {
			return _skipTime.Run(PostProcess());
		}

		IEnumerator PostProcess() {
			foreach (FlowPostProcessor processor in _processors) {
				if (processor.GetPostProcess(out IEnumerator routine)) {
					yield return routine;
				}
			}
		}
	}
}
