using System.Collections;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "FlowPathPostProcessor", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/PathPostProcess" + "/" + nameof(FlowPathPostProcessor))]
	class FlowPathPostProcessor : PathPostProcessor
	{
		/// <summary>
		/// Any flow post-processor can be assigned here. When none is assigned, PostProcess reports
		/// no work.
		/// </summary>
		[SerializeField]
		FlowPostProcessor _flowPostprocessor;

		/// <summary>
		/// Lets code in the same assembly swap the processor after the asset loads.
		/// </summary>
		internal FlowPostProcessor FlowPostprocessor
		{
			get => _flowPostprocessor;
			set => _flowPostprocessor = value;
		}
		protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
		{
			if (_flowPostprocessor == null)
			{
				postProcess = null;
				return false;
			}
			
			// The assigned processor decides both whether there is work and which enumerator runs.
			return _flowPostprocessor.GetPostProcess(out postProcess);
		}
	}
}
