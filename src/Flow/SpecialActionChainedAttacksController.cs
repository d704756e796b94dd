/*
 * Two-click targeting for chained attacks. Until the first target is stored, the hovered attack
 * goes from the unit to the hovered node; after that, it goes from the first target to the hovered
 * node. A second valid click writes both targets into the context and validates it, and right
 * click drops the first target.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	internal class SpecialActionChainedAttacksController : MonoBehaviour
	{
		[SerializeField]
		private AttackFactory _attackFactory;

		private AttackContext _currentAttack;
		private Node _firstTarget;

		internal void Init()
		{
			_firstTarget = null;
		}

		internal void BeforeUpdate(SAContext context)
		{
			// Copies the extend graph of the last computed attack, or null when there is none.
			context.ExtendGraph.Copy(_currentAttack?.ExtendGraph);
		}

		internal void UpdateController(TacticMapGraph tacticMap, TacticMapView view, CharacterInstance unit, Node target)
		{
			_currentAttack = null == _firstTarget
				? tacticMap.GetAttack(unit, target, _attackFactory)
				: _attackFactory.GetAttack(tacticMap, unit, _firstTarget, target);
			view.Draw(target, _currentAttack, true);
		}

		internal bool TryPerformAction(Node target, SAContext context)
		{
			// A click counts only on the node the current attack was built for, and only when that
			// attack's area holds at least one node.
			if (null == target
				|| null == _currentAttack
				|| _currentAttack.Pivot != target
				|| null == _currentAttack.AoeContext
				|| _currentAttack.AoeContext.Nodes.IsNullOrEmpty())
				return false;

			if (null == _firstTarget)
			{
				_firstTarget = target;
				// Returns false so the caller keeps the action open for the second click.
				return false;
			}

			context.targetNode = _firstTarget;
			context.secondTarget = target;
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
