/*
 * Paints the nodes watched by a snake basket found on the current Target. The painter view depends
 * on whether the snake is out or in. If Target holds no snake basket, nothing is drawn.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[AddComponentMenu("ValleLia/TacticMap/View/SnakeBasketVigilanceView")]
	internal class SnakeBasketVigilanceView : SubGraphPainter
	{
		#region Serialized Fields

		[SerializeField]
		private TacticMapFlowManager _flow;

		[SerializeField]
		private PainterView _snakeOutView;

		[SerializeField]
		private PainterView _snakeInView;

		#endregion

		#region Fetch Methods

		/// <summary>
		/// Redraw is requested for every target, as the snake state can change between draws.
		/// </summary>
		protected override bool NeedsRedraw(Node target)
		{
			return true;
		}

		internal override void FetchAndDraw()
		{
			if (_flow.TacticMap.TryFindPropModule(Target, out SnakeBasket snakeBasket))
			{
				PainterView painterView = snakeBasket.SnakeIsOut ? _snakeOutView : _snakeInView;

				using (PoolableList<Node>.Pool(out List<Node> nodes))
				{
					// The basket fills the list with its watched nodes, and each is drawn with the
					// chosen view.
					snakeBasket.FillWatchesNodes(nodes);
				
					foreach (Node node in nodes)
					{
						Draw(node, painterView);
					}
				}
			}
		}

		#endregion
	}
}
