/*
 * Hands every path to the flame flow post-processor. It always reports a post-process and passes
 * on whatever enumerator TryActivate returns.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Attack;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "FlamePathPostProcessor", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/PathPostProcess" + "/" + nameof(FlamePathPostProcessor))]
	class FlamePathPostProcessor : PathPostProcessor
	{
		[SerializeField]
		FlameFlowPostProcessor _flowPostProcessor;

		protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
		{
			postProcess = _flowPostProcessor.TryActivate(path);
			return true;
		}
	}
}
