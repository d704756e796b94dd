using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Path;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	/// <summary>
	/// Class used to store control logic about how to aggregate hovered cells
	/// </summary>
	public class NodeSelectorContext
	{
		public CharacterInstance selectedUnit;
		public TacticMapGraph graph;
		public Vector3 world;

		public Node hovered;
		/// <summary>
		/// Position within hoveredNodes for the aggregation step.
		/// </summary>
		public int currentIndex;
		public List<Node> hoveredNodes;

		public ExtendGraphContext extendGraph;
	}
}
