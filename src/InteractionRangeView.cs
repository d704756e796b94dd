/*
 * Highlights, while interact mode is on and a unit is selected, the nodes around that unit where
 * any configured interaction condition holds. Nodes come from the tactic map's range query, are
 * filtered by the condition list and are drawn in white.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	internal class InteractionRangeView : SubGraphPainter
	{
		#region Serialized Fields

		[SerializeField]
		private TacticMapFlowManager _flow;

		[SerializeField]
		private CharacterInstanceReference _selectedUnit;

		[SerializeField]
		private BoolTarget _interactMode;

		[SerializeField]
		private List<CanInteractCondition> _conditions;

		#endregion

		#region Fetch Methods

		protected override bool NeedsRedraw(Node target)
		{
			return true;
		}

		internal override void FetchAndDraw()
		{
			if (_interactMode.GetValue() == false || _selectedUnit.Object.IsNull())
			{
				return;
			}

			using (PoolableList<Node>.Pool(out List<Node> availableNodes))
			{
				// The range argument (0, 3) and the false flag are passed to the map's range query
				// as they stand.
				_flow.TacticMap.FillNodesInRange(_selectedUnit.Object, new Vector2Int(0, 3), false, availableNodes);

				// Walks backwards so RemoveAt does not shift the indices still to be visited.
				for (int i = availableNodes.Count - 1; i >= 0; i--)
				{
					var node = availableNodes[i];
					if (IsValid(node) == false)
					{
						availableNodes.RemoveAt(i);
					}
				}

				foreach (Node node in availableNodes)
				{
					Draw(node, Color.white);
				}
			}
		}

		/// <summary>
		/// True as soon as one condition accepts the node. An empty condition list rejects every
		/// node, so nothing is drawn.
		/// </summary>
		private bool IsValid(Node node)
		{
			foreach (CanInteractCondition condition in _conditions)
			{
				if (condition.IsValid(node))
				{
					return true;
				}
			}

			return false;
		}

		#endregion
	}
}
