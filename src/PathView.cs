/*
 * Chooses a colour for each node of a path from the path's state and the node's index.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[AddComponentMenu(nameof(ValleLia) + "/" + nameof(TacticMap) + "/View/" + nameof(PathView))]
	public class PathView : BasePathView
	{
		[SerializeField]
		Color _preview = Color.grey;
		[SerializeField]
		Color _bonusPreview = Color.magenta;
		
		[SerializeField]
		Color _jump = Color.green;
		[SerializeField]
		Color _reached = Color.yellow;
		[SerializeField]
		Color _ahead = Color.red;

		#region override methods

		protected override void DrawPath(List<PathContext> pathContext)
		{

		}

		#endregion

		#region private methods

		/// <summary>
		/// For Preview, a jump-over node wins, then any index past the cost gets the bonus colour.
		/// With cost 3, node 4 gets the bonus colour unless it is a jump. Reached gives white. For
		/// any other state, indices past CurrentIndex get _reached and the rest get _ahead.
		/// </summary>
		private Color GetNodeColor(PathContext path, int nodeIndex)
		{
			switch (path.path.State)
			{
				case EPathState.Preview:
					if (path.HasJumpOver(nodeIndex, out _, out _))
						return _jump;
					if (nodeIndex > path.Cost)
						return _bonusPreview; 
					
					return _preview;
				case EPathState.Reached:
					return Color.white;
				default:
					if (nodeIndex > path.path.CurrentIndex)
						return _reached;
					return _ahead;
			}
		}

		#endregion
	}
}
