/*
 * Rebuilds a shared list of node ranges, one for each revealed room and direction, that holds the
 * nodes on that room's frontier toward the next room. It runs as a flow post-process step and does
 * the work synchronously. It frees the previous ranges, fills new pooled ranges from the tactic
 * map, and publishes the list through _nodeRanges. The static helpers group nodes into connected
 * zones by following graph edges.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "FrontierRangeComputer", menuName = "ValleLia/TacticMap/FlowPostProcess/FrontierRangeComputer")]
	internal class FrontierRangeComputer : FlowPostProcessor
	{
		[SerializeField] private TacticMapFlowManager _flow = default;
		[SerializeField] private NodeRangeList _nodeRanges;

		public static void SplitConnexZones(List<Node> nodes, List<NodeRange> connexZones)
		{
			// Example: a and c are not adjacent, and b touches both. Node a opens zone 1 and c
			// opens zone 2. When b arrives, zone 1 is merged into zone 2, so the result is one
			// zone holding c, a and b.
			foreach (var node in nodes)
			{
				if (TryFindConnexZone(node, connexZones, out var zone))
				{
					zone.Add(node);
					continue;
				}

				var newZone = NodeRange.Get();
				connexZones.Add(newZone);
				newZone.Add(node);
			}
		}

		public static bool TryFindConnexZone(Node node, List<NodeRange> connexZones, out NodeRange connexZone)
		{
			connexZone = null;
			// Zones are scanned from the end, so RemoveAt(i) never shifts a zone that is still to
			// be visited. The first zone found becomes the target, and every later zone that
			// touches the node is merged into it and freed. This keeps zones disjoint when one
			// node bridges several of them.
			for (int i = connexZones.Count - 1; i >= 0; --i)
			{
				var zone = connexZones[i];
				
				if (TryFindNeighbor(node, zone, out _))
				{
					if (connexZone == null)
					{
						connexZone = zone;
					}
					else
					{
						connexZone.AddRange(zone);
						connexZones.RemoveAt(i);
						zone.Free();
					}
				}
			}
			return connexZone != null;
		}

		public static bool TryFindNeighbor(Node node, NodeRange range, out Node neighbor)
		{
			// The search returns on the first edge whose target lies in the range.
			foreach (var edge in node.AllEdges())
			{
				if (range.Contains(edge.To))
				{
					neighbor = edge.To;
					return true;
				}
			}
			neighbor = null;
			return false;
		}

		protected override bool PostProcess(out IEnumerator postProcess)
		{
			UpdateNodeRange();       

			postProcess = null;
			return false;
		}
		
		private void UpdateNodeRange()
		{
			var nodeRanges = _nodeRanges.GetValue;
			// The old ranges go back to their pool before the list is refilled, so nothing is kept
			// from the previous run.
			ClearZones(nodeRanges);

			if (_flow.IsNull() || _flow.TacticMap == null || _flow.TilemapGraph.IsNull())
			{
				// The cleared list is still published, so consumers see no frontiers instead of
				// stale ones.
				_nodeRanges.Set(nodeRanges);
				return;
			}

			var tileGraph = _flow.TilemapGraph;
			var tacticmap = _flow.TacticMap;
			foreach (var room in tileGraph.RevealedRooms)
			{
				foreach (var direction in TilemapGraphComputer.AllDirections)
				{
					var nodeRange = NodeRange.Get();
					tacticmap.FillNextRoomFrontierNodes(room, direction, null, nodeRange);
					// An empty range is freed instead of added, so the list holds only room and
					// direction pairs that have frontier nodes.
					if (nodeRange.IsNullOrEmpty())
					{
						nodeRange.Free();
						continue; 
					}
					nodeRanges.Add(nodeRange);
				}
			}

			_nodeRanges.Set(nodeRanges);
		}

		private void ClearZones(List<NodeRange> zones)
		{
			zones.FreeAndClear();
		}
	}
}
