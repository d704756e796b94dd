/*
 * Returns the camera's pixels-per-unit reset as the post-process, or nothing when the flow or its
 * camera is missing.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "ResetCameraZoomPostProcessor",
		menuName = "ValleLia/TacticMap/FlowPostProcess/ResetCameraZoomPostProcessor")]
	internal class ResetCameraZoomPostProcessor : FlowPostProcessor {
		[SerializeField] TacticMapFlowManager _flow;
		protected override bool PostProcess(out IEnumerator postProcess)
		{
			if (_flow?.Camera == null)
			{
				postProcess = null;
				return false;
			}

			postProcess = _flow.Camera.ResetPPU();
			return true;
		}
	}
}
