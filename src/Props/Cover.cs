/*
 * Prop module with a damage reduction value and the nodes it protects, queried by node and updated
 * in place.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap.Props
{
	public class Cover : PropModule
	{
		public int DamageReduction { get; private set; }
		private List<Node> _coveredNodes;

		public Cover(int reduction, List<Node> covered)
		{
			DamageReduction = reduction;
			// The list reference is stored, not copied, so IsCovered sees later changes made to
			// it.
			_coveredNodes = covered;
		}
		internal bool IsCovered(Node candidate) => _coveredNodes.Contains(candidate);
		internal void FillCoveredNodes(List<Node> nodes)
		{
			nodes.AddRange(_coveredNodes);
		}
		internal void ResetCoveredNodes(List<Node> newCovered)
		{
			// Updates the stored list itself instead of replacing it, so any holder of that
			// reference sees the new nodes.
			_coveredNodes.Synchronize(newCovered);
		}

		public override string ToString()
		{
			return $"Cover DR {DamageReduction}";
		}
	}
}
