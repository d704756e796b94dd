/*
 * Two-click targeting: the first click looks up the character on the node and stores it in the
 * context, and the second click sets the target node and validates. When the lookup gives null,
 * the next click is treated as a first click again. Right click forgets the stored character.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	internal class SpecialActionCharacterAndNodeController : MonoBehaviour
	{
		private CharacterInstance _firstTarget;

		internal void Init()
		{
			_firstTarget = null;
		}

		/// <summary>
		/// This action type draws no hover preview.
		/// </summary>
		internal void UpdateController(TacticMapGraph tacticMap, TacticMapView view, CharacterInstance unit, Node target) { }

		internal bool TryPerformAction(Node target, SAContext context)
		{
			if (null == target)
				return false;

			if (_firstTarget == null)
			{
				context.tacticMap.TryFindCharacterOnNode(target, out _firstTarget);
				context.characterTarget = _firstTarget;
				return false;
			}

			context.characterTarget = _firstTarget;
			context.targetNode = target;
			context.validated = true;
			return true;
		}

		internal bool RighClick()
		{
			if (_firstTarget == null)
				return false;
			_firstTarget = null;
			return true;
		}
	}
}
