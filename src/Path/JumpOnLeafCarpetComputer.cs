/*
 * Adds temporary edges into each leaf carpet's origin node from higher nodes around it. In each of
 * the four directions, it links the nearest ring of higher nodes, searching up to the agent's
 * horizontal jump characteristic plus one cells away. Compute only builds these edges when the
 * cache is not yet computed.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
	[CreateAssetMenu(fileName = nameof(JumpOnLeafCarpetComputer), menuName = "ValleLia/TacticMap/Path/JumpOnLeafCarpetComputer")]
	public class JumpOnLeafCarpetComputer : GraphComputer
	{
		[SerializeField] private Characteristic _horizontalJumpOver;
		[SerializeField] private float _weight = 1;
		
		protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
		{
			if (!ComputedCache)
			{
				ComputeCache(graph, selectedAgent);
			}
		}

		protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
		{
			// A null agent, an agent in a vehicle or an agent with no current node gets no carpet
			// edges.
			if (selectedAgent.IsNull() || selectedAgent.IsInVehicle() || selectedAgent.CurrentNode is null)
			{
				return;
			}

			using var poolLeaf = graph.PoolPropModules(out List<LeafCarpet> carpets);
			if (carpets.IsNullOrEmpty())
			{
				return;
			}

			// With a characteristic value of 2, distances 1, 2 and 3 are searched.
			var maxJump = selectedAgent.GetCharacteristicValue(_horizontalJumpOver) + 1;
			foreach (var leafCarpet in carpets)
			{
				var origin = leafCarpet.Origin;
				// Blocked carpet origins get no incoming edges.
				if (origin.Blocked) continue;

				ConnectLeafToNode(graph, EDirection.UP, maxJump, origin);
				ConnectLeafToNode(graph, EDirection.DOWN, maxJump, origin);
				ConnectLeafToNode(graph, EDirection.LEFT, maxJump, origin);
				ConnectLeafToNode(graph, EDirection.RIGHT, maxJump, origin);
			}
		}

		private void ConnectLeafToNode(TacticMapGraph graph, EDirection direction, int maxDistance, Node node)
		{
			bool added = false;
			for (int dist = 1, maxDist = maxDistance; dist <= maxDist; dist++)
			{
				using var poolNeighbours = graph.PoolDistantNeighbours(node, direction, dist, out var neighbours);
				foreach (var neighbour in neighbours)
				{
					if (node.ElevationDeltaTo(neighbour) > 0)
					{
						// The edge runs from the neighbour into the carpet origin, and its cost
						// scales with distance: at distance 2 with a weight of 1.5 it costs 3.
						neighbour.TempConnect(node, dist * _weight);
						added = true;
					}
				}

				// The search stops at the first distance that produced any edge, so farther higher
				// nodes in that direction are not linked.
				if (added)
				{
					break;
				}
			}
		}
	}
}
