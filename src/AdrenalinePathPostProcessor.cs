/*
 * Adds adrenaline and surge to a unit after it moves, except on bonus movement. The factory turns
 * the path into an adrenaline context, and the apply asset consumes it.
 */
using System.Collections;
using UnityEngine;
using Rentetor.ValleLia.TacticMap.Adrenaline;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "AdrenalinePathPostProcessor", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/PathPostProcess" + "/" + nameof(AdrenalinePathPostProcessor))]
	public class AdrenalinePathPostProcessor : PathPostProcessor
	{
		[SerializeField]
		private AdrenalineFactory _factory;

		[SerializeField]
		private ApplyAdrenaline _apply;

		protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
		{
			postProcess = null;
			if (path.IsBonusMovement)
				return false;
			
			postProcess = PostProcess(path);
			return true;
		}

		/// <summary>
		/// This method has no yield, so it is not an iterator. Calling it from the override applies
		/// adrenaline and surge right away, and the enumerator it hands back is null.
		/// </summary>
		private IEnumerator PostProcess(PathContext path)
		{
			AdrenalineContext context = _factory.Compute(path);
			_apply.AddAdrenaline(context);
			_apply.AddSurge(path);

			return null;
		}
	}
}
