/*
 * Checks a grid-drawn pattern of required and forbidden neighbours against a NeighborsCache. Each
 * rule's grid cell is turned into an offset from the pattern centre, with Y flipped to match the
 * tactic map. The check fails on the first rule that is broken, and an empty rule list always
 * passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[System.Serializable]
	public class NeighborRule
	{
		[SerializeField, HideInInspector] private Vector2Int _size = default;
		[SerializeField, HideInInspector] private Vector2Int _center = default;
		[SerializeField, HideInInspector] private List<NodeRule> _rules = default;
		
		public bool TryRule(NeighborsCache cache)
		{
			foreach (var rule in _rules)
			{
				var offset = rule.offset - _center;
				// Y axis is inverted on TacticMap
				offset.y = -offset.y;

				bool hasNode = cache.HasNeighbour(offset, out var node);
				if (!TryRule(rule, hasNode)) return false;
			}
			return true;
		}

		private bool TryRule(NodeRule rule, bool hasNode)
		{
			switch (rule.rule)
			{
				case YesNoNoneEnum.yes: return hasNode;
				case YesNoNoneEnum.no: return !hasNode;
				// A centre cell and any unknown rule value do not constrain the pattern.
				case YesNoNoneEnum.center: return true;
				default: return true;
			}
		}
	} 
}
