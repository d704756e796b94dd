/*
 * Extends the tactical map graph with helpers for the whole battle layer: aligning and linking
 * room graphs during level assembly, looking up nodes by coordinates, neighbours, ranges and
 * occupancy, managing props and their modules, and finding or killing characters, vehicles,
 * prisoners, miners and the boss. It also resolves spawn points and reinforcements, reads tilemaps
 * and sorting, and drives the camera and view. Most queries come in two shapes. A Fill method
 * appends to a list the caller owns without clearing it. A Pool method takes a list from a pool,
 * fills it and returns a disposable handle that the caller must dispose to give the list back.
 * Coordinate lookups go through static dictionaries held on Node that are not tied to one graph,
 * so lookups that need this graph's nodes filter them through NodesHash, and the extend graph is
 * searched as a separate fallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Extensions;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.Vehicles;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.Tilemaps;
using SSorting = Rentetor.ValleLia.TacticMap.TacticMapGraph.SSorting;

namespace Rentetor.ValleLia.TacticMap
{
	/// <summary>
	/// Only static and extension members live here. The state it keeps is three lazily created
	/// static collections: the prop scratch list, the tilemap renderer cache and the lock scope
	/// list. Each is shared by every graph and every caller.
	/// </summary>
	public static class TacticMapGraphExtensions
	{
		/// <summary>
		/// Computes the step offset between two rooms from their sizes alone; the graph instance is
		/// not read, and the direction is passed through to TilemapGraphComputer, which decides how
		/// the two sizes combine.
		/// </summary>
		public static Vector2Int GetOffset(this TacticMapGraph tacticMap, Room prev, Room next, EDirection direction)
		{
			var prevSize = prev.GetSize();
			var nextSize = next.GetSize();
			return TilemapGraphComputer.GetOffset(prevSize, nextSize, direction);
		}

		/// <summary>
		/// Shifts cell bounds by a world-space offset. Min and max are turned into world points,
		/// moved, then snapped back to cells with WorldToCell, so an offset smaller than a cell can
		/// leave the bounds in place or move them by one cell. BoundsInt is a struct, so only the
		/// returned copy changes, not the caller's variable.
		/// </summary>
		public static BoundsInt Offset(this BoundsInt bounds, Grid grid, Vector3 offset)
		{
			Vector3 min = grid.CellToWorld(bounds.min) + offset;
			Vector3 max = grid.CellToWorld(bounds.max) + offset;
			var minStep = grid.WorldToCell(min);
			var maxStep = grid.WorldToCell(max);
			bounds.SetMinMax(minStep, maxStep);
			return bounds;
		}

		/// <summary>
		/// Builds the cell offset used to align next's Dijkstra graph with prev's: the size-based
		/// step offset from GetOffset, plus the gap between the two rooms' bounds once each is
		/// shifted by its transform position in the grid.
		/// </summary>
		public static Vector2Int GetDijkstraGraphOffset(this TacticMapGraph tacticMap, Room prev, Room next, EDirection direction)
		{
			var nbSteps = tacticMap.GetOffset(prev, next, direction);
			var b        = prev.GetBounds();
			b = b.Offset(tacticMap.Grid, prev.transform.position);
			var nb       = next.GetBounds();
			nb = nb.Offset(tacticMap.Grid, next.transform.position);
			// Horizontal moves add the difference of the bounds' xMin to x; vertical moves add the
			// difference of yMin to y. Example: for Left, with prev bounds starting at xMin 2 and
			// next at xMin 5, a size offset of (-4, 0) becomes (-1, 0).
			switch (direction)
			{
				case EDirection.Left:
				case EDirection.Right:
					var yOffset0 = nb.xMin - b.xMin;
					nbSteps += new Vector2Int(yOffset0, 0);
					break;
				case EDirection.Up:
				case EDirection.Down:
					var xOffset0 = nb.yMin - b.yMin;
					nbSteps += new Vector2Int(0, xOffset0);
					break;
			}

			return nbSteps;
		}

		/// <summary>
		/// Finds how far next must still move, in cells, for its first anchor on the facing side to
		/// sit one step beyond prev's first anchor in the given direction. Zero means they already
		/// meet, or that either side has no anchors.
		/// </summary>
		public static Vector2Int GetAnchorsOffset(this TacticMapGraph tacticMap, Room prev, Room next, EDirection direction)
		{
			// Takes where next would have to be if prev sat at the origin and subtracts how far
			// next already sits from prev, which leaves only the missing correction. Z is dropped
			// so anchors compare on the flat grid.
			var nextRoomOffset       = GetNextRoomOffset(tacticMap.Grid, Vector3.zero, prev, next, direction);
			                           nextRoomOffset       -= (next.transform.position - prev.transform.position);
			                           nextRoomOffset       =  nextRoomOffset.SetZ(0);
			List<Vector3Int> anchors = tacticMap.Grid.GetAnchors(prev, direction, Vector3.zero);
			// Next's anchors are read on the reversed side, the one facing prev, and shifted by
			// the correction, so both anchor sets are in the same cell frame.
			List<Vector3Int> nextRoomAnchors = tacticMap.Grid.GetAnchors(next, direction.Reverse(), nextRoomOffset);
			
			if (anchors.IsNullOrEmpty() || nextRoomAnchors.IsNullOrEmpty())
				return Vector2Int.zero;
			
			// One cell step in the travel direction: matching anchors are expected to be
			// neighbours, not on the same cell.
			var prevDelta = TilemapGraphComputer.GetCoordinatesOffset(direction);
			
			var anchor         = anchors.SafeGet(0);
			var expectedAnchor = nextRoomAnchors.SafeGet(0);
			// Only the first anchor of each side is compared. Example: anchor (4,2,0), expected
			// anchor (5,2,0) and a step of (1,0,0) give a delta of zero, so the rooms need no
			// further move. The delta is negated so the result is the move rather than the gap.
			var deltaAnchor    = expectedAnchor - anchor - prevDelta;
				
			return new Vector2Int(-deltaAnchor.x, -deltaAnchor.y);
		}

		/// <summary>
		/// Returns the world offset that places neighbour against prev on the given side by making
		/// one world corner of neighbour land on one corner of prev, then adds prevPos. Corners
		/// come from cell bounds: min, max, and min raised by the height for the Top corner.
		/// </summary>
		public static Vector3 GetNextRoomOffset(Grid grid, Vector3 prevPos, Room prev, Room neighbour, EDirection direction)
		{
			var nextBounds = neighbour.GetBounds();
			var nextLeft   = grid.CellToWorld(nextBounds.min);
			var nextRight  = grid.CellToWorld(nextBounds.max);
			var nextTop    = grid.CellToWorld(nextBounds.min + (nextBounds.size.y) * Vector3Int.up);

			var prevBounds = prev.GetBounds();
			var prevLeft   = grid.CellToWorld(prevBounds.min);
			var prevRight  = grid.CellToWorld(prevBounds.max);
			var prevTop    = grid.CellToWorld(prevBounds.min + (prevBounds.size.y) * Vector3Int.up);

			Vector3 nextRoomPos = default;
			// Each case subtracts the neighbour corner that must land on a prev corner. Right puts
			// next's min on prev's Top, Left puts next's Top on prev's min, Up puts next's Top on
			// prev's max, and Down puts next's max on prev's Top. Any other direction leaves a
			// zero offset, so the result is just prevPos.
			switch (direction)
			{
				case EDirection.Right: nextRoomPos = prevTop - nextLeft; break;
				case EDirection.Left: nextRoomPos  = prevLeft - nextTop; break;
				case EDirection.Up: nextRoomPos    = prevRight - nextTop; break;
				case EDirection.Down: nextRoomPos  = prevTop - nextRight; break;
			}

			return nextRoomPos + prevPos;
		}

		/// <summary>
		/// Converts the room's anchor objects on one side into grid cells. The offset is added in
		/// world space first, so anchors of a room that has not been moved yet can be read as if it
		/// had been.
		/// </summary>
		public static List<Vector3Int> GetAnchors(this Grid grid, Room room, EDirection direction, Vector3 offset)
		{
			return room.GetAnchors(direction).ConvertAll(a => grid.WorldToCell(a.transform.position + offset));
		}
		
		/// <summary>
		/// Maps each anchor on the side to the Dijkstra node at its world position. Anchors with no
		/// node there are dropped, so the list can be shorter than the anchor count, or empty.
		/// </summary>
		public static List<Node> GetAnchors(this DijkstraGraph dijkstra, Room room, EDirection direction)
		{
			List<Node> nodes = room.GetAnchors(direction).ConvertAll(a => dijkstra.GetNode(a.transform.position));
			nodes.RemoveAll(n => n == null);
			return nodes;
		}
		
		#region Graph Linking

		/// <summary>
		/// Performs the actual connection between graphs
		/// </summary>
		/// <param name="tacticMap">the "main" graph</param>
		/// <param name="prev">previously added tilemap</param>
		/// <param name="next">room to be connected</param>
		/// <param name="nextGraph">Dijkstra Graph of the next room</param>
		/// <param name="direction">Direction of Next to Prev</param>
		public static void ConnectGraph(this TacticMapGraph tacticMap, Room prev, Room next, DijkstraGraph nextGraph, EDirection direction)
		{
			// Linking involves only the main navigation graph and the next room's graph;
			// TilemapGraphComputer.ConnectGraphs decides which nodes get edges between them.
			TilemapGraphComputer.ConnectGraphs(tacticMap.NavigationGraph, nextGraph);
		}

		#endregion

		/// <summary>
		/// Fills the given path through the navigation graph while ignoring blockers; the path
		/// object is written in place and nothing is returned.
		/// </summary>
		public static void GetPathIgnoreBlockers(this TacticMapGraph tacticMap, NodePath path, Node from, Node to)
		{
			tacticMap.NavigationGraph.FindPathIgnoreBlockers(@path, from, to);
		}

		/// <summary>
		/// The room fills both lists itself; nextFrontier defaults to null and is passed on as
		/// given.
		/// </summary>
		public static void FillNextRoomFrontierNodes(this TacticMapGraph tacticMap, TacticMapRoom room, EDirection direction, List<Node> frontier, List<Node> nextFrontier = null)
		{
			room.FillFrontiers(direction, frontier, nextFrontier);
		}
		
		public static void FillNextRoomNodes(this TacticMapGraph tacticMap, TacticMapRoom room, EDirection direction, List<Node> nextRoomNodes)
		{
			room.FillNextRoomNodes(direction, nextRoomNodes);
		}

		/// <summary>
		/// Appends every collection of other onto graph, and other is only read. Nodes go through
		/// AddNodes, while edges, entities, exit zone and special spawns are appended directly;
		/// props skip null entries.
		/// </summary>
		public static void Merge(this TacticMapGraph graph, TacticMapGraph other)
		{
			graph.Agents.AddRange(other.Agents);

			graph.AddNodes(other.NodesList);
			graph.Edges.AddRange(other.Edges);

			graph.Vehicles.AddRange(other.Vehicles);
			graph.DelayedVehicles.AddRange(other.DelayedVehicles);
			graph.Miners.AddRange(other.Miners);
			graph.Prisoners.AddRange(other.Prisoners);
			graph.ExitZone.AddRange(other.ExitZone);
			graph.Props.    AddRangeNotNull(other.Props);
			graph.AllProps.AddRangeNotNull(other.AllProps);
			
			graph.AllSpecialSpawns.AddRange(other.AllSpecialSpawns);
		}

		#region Node Querying

		/// <summary>
		///     Returns a pooled list of nodes that satisfy the predicate.
		/// </summary>
		/// <remarks>
		///     The pooled list is disposable, and as such should be disposed along with the input list.
		/// </remarks>
		public static PoolableList<Node> PoolNodesPredicate(this TacticMapGraph tacticMap, Predicate<Node> predicate, out List<Node> nodes)
		{
			// The returned handle owns nodes. The fill happens right away, and disposing the
			// handle returns the list to the pool, after which nodes must not be used.
			var list = PoolableList<Node>.Pool(out nodes);
			tacticMap.FillNodesPredicate(predicate, nodes);
			return list;
		}

		/// <summary>
		///     Fills the list with the nodes that satisfy the predicate.
		/// </summary>
		public static void FillNodesPredicate(this TacticMapGraph tacticMap, Predicate<Node> predicate, List<Node> toFill)
		{
			tacticMap.FillAndSort(predicate, null, toFill);
		}

		/// <summary>
		///     Fills the list with the nodes that satisfy the predicate. &amp; sorts the result.
		/// </summary>
		public static void FillAndSort(this TacticMapGraph tacticMap, Predicate<Node> predicate, Comparison<Node> comparison, List<Node> toFill)
		{
			// With no predicate every node is copied; otherwise each node is tested in graph
			// order. Results are appended to toFill without clearing it. When a comparison is
			// given, the sort covers the whole list, including entries that were there before the
			// call.
			if (predicate == null) //Revert to GetNodes
			{
				toFill.AddRange(tacticMap.Nodes);
			}
			else
			{
				foreach (Node node in tacticMap.Nodes)
				{
					if (predicate(node))
					{
						toFill.Add(node);
					}
				}
			}
			if (comparison != null)
				toFill.Sort(comparison);
		}

		/// <summary>
		///     Returns the Geometrical Barycentre of two Nodes.
		///     AKA: The point at equal distance between the two nodes.
		///     The result of this function will always be either an existing node, or a nullptr.
		/// </summary>
		public static Node Barycentre(this TacticMapGraph tacticMap, Node n1, Node n2)
		{
			// Wraps the two nodes in a pooled list so the list version does the work; the pool is
			// returned when the method exits.
			using var pool = PoolableList<Node>.Pool();
			pool.List.Add(n1);
			pool.List.Add(n2);
			return tacticMap.Barycentre(pool.List);
		}

		/// <summary>
		///     Returns the Geometrical Barycentre of a list of Nodes.
		///     AKA: The point at equal distance between all the nodes in the list.
		///     The result of this function will always be either an existing node, or a nullptr.
		/// </summary>
		public static Node Barycentre(this TacticMapGraph tacticMap, List<Node> nodes)
		{
			// Null or empty input has no centre, so no node is returned.
			if (nodes.IsNullOrEmpty())
				return null;

			// Averages the x and y coordinates and ignores z; dividing a Vector2Int by the count
			// truncates. Example: coordinates (1,2) and (4,5) sum to (5,7), which divides to
			// (2,3).
			Vector2Int mean = default;
			foreach (Node node in nodes)
			{
				mean.x += node.Coordinates.x;
				mean.y += node.Coordinates.y;
			}

			mean /= nodes.Count;

            // The mean cell may hold no node, for instance when the inputs sit on either side of a
            // gap.
            Node result = tacticMap.NavigationGraph.GetNode(mean);

			if (result != null)
				return result;

			else 
			{
				// Fallback: the world-space barycentre of the nodes, then the first node that
				// FillNodesAtPosition finds within 10 of it; null if none is that close.
				var barycentre = nodes.Barycentre();
				using (PoolableList<Node>.Pool(out List<Node> nearestNodes))
				{
					tacticMap.FillNodesAtPosition(barycentre, nearestNodes, 10f);
					return nearestNodes.SafeGetWithDefault(0);
				}
			}
		}

		/// <summary>
		///     Returns the Barycentre of all the navigable Nodes in the level.
		///     AKA: The point at equal distance between all the Nodes in the level.
		///     The result of this function will always be either an existing node, or a nullptr.
		/// </summary>
		public static Node Barycentre(this TacticMapGraph tacticMap)
		{
			// Covers every node in NodesList, so the result is the node at the mean coordinates of
			// the whole level, or the fallback near it.
			return tacticMap.Barycentre(tacticMap.NodesList);
		}

		/// <summary>
		/// Returns the Node at given coordinates
		/// </summary>
		public static Node GetNodeByCoordinates(this TacticMapGraph tacticMap, Vector3Int coordinates)
		{
			// Node.NodesAtCoordinate is static and can hold nodes that are not in this graph, so
			// only a node found in NodesHash is returned. Exact coordinates are tried first, then
			// base coordinates.
			if (Node.NodesAtCoordinate.TryGetValue(coordinates, out List<Node> nodesAt) && !nodesAt.IsNullOrEmpty())
			{
				foreach (Node node in nodesAt)
					if (tacticMap.NodesHash.Contains(node))
						return node;
			}

			if (Node.NodesAtBaseCoordinate.TryGetValue(coordinates, out List<Node> nodesAtBase) && !nodesAtBase.IsNullOrEmpty())
			{
				foreach (Node node in nodesAtBase)
					if (tacticMap.NodesHash.Contains(node))
						return node;
			}

			// Null when neither lookup yields a node of this graph.
			return null;
		}

		/// <summary>
		/// Returns the first Node located at the 2D coordinates x,y.
		/// </summary>
		public static Node GetNodeAt2DCoordinates(this TacticMapGraph tacticMap, Vector3Int coordinates)
		{
			// Drops z and looks up by x and y alone.
			return GetNodeAt2DCoordinates(tacticMap, coordinates.Convert2D());
		}

		/// <inheritdoc cref="GetNodeAt2DCoordinates(Rentetor.ValleLia.TacticMap.TacticMapGraph,UnityEngine.Vector3Int)"/>
		public static Node GetNodeAt2DCoordinates(this TacticMapGraph tacticMap, Vector2Int coordinates)
		{
			// Returns the first node stored for the 2D cell in the static lookup, with no
			// NodesHash check, so it may be a node outside this graph. Returns null when the cell
			// has no entry.
			if (!Node.NodesAt2DCoordinate.TryGetValue(coordinates, out List<Node> nodesAt))
				return null;
			return nodesAt.SafeGet(0);
		}

		/// <summary>
		/// Fills the list with the Nodes laying on the same 2D (X and Y) coordinates. Those nodes can have different Z coordinates
		/// </summary>
		public static void FillNodesAt2dCoordinates(this TacticMapGraph tacticMap, Node origin, List<Node> toFill)
		{
			// Uses the node's base coordinates, not its current ones, to pick the 2D cell.
			tacticMap.FillNodesAt2dCoordinates(origin.BaseCoordinates, toFill);
		}
		
		/// <inheritdoc cref="FillNodesAt2dCoordinates(Rentetor.ValleLia.TacticMap.TacticMapGraph,Rentetor.ValleLia.Pathfinding.Node,System.Collections.Generic.List{Rentetor.ValleLia.Pathfinding.Node})"/>
		public static void FillNodesAt2dCoordinates(this TacticMapGraph tacticMap, Vector3Int coordinates, List<Node> toFill)
		{
			tacticMap.FillNodesAt2dCoordinates(coordinates.Convert2D(), toFill);
		}
		
		/// <inheritdoc cref="FillNodesAt2dCoordinates(Rentetor.ValleLia.TacticMap.TacticMapGraph,Rentetor.ValleLia.Pathfinding.Node,System.Collections.Generic.List{Rentetor.ValleLia.Pathfinding.Node})"/>
		public static void FillNodesAt2dCoordinates(this TacticMapGraph tacticMap, Vector2Int coordinates, List<Node> toFill)
		{
			// Appends, without duplicates, each node at the 2D cell that belongs to this graph;
			// nodes at every elevation there qualify.
			if (!Node.NodesAt2DCoordinate.TryGetValue(coordinates, out List<Node> nodesAt) || nodesAt.IsNullOrEmpty())
				return;
			foreach (Node node in nodesAt)
			{
				if (tacticMap.NodesHash.Contains(node))
					toFill.AddNotNullNoDuplicate(node);
			}
		}

		/// <summary>
		/// Picks the node treated as on top at an x,y cell. A boss node with exactly these 3D
		/// coordinates wins outright. Otherwise the highest-elevation main-graph node at that cell
		/// is chosen, and failing that, the highest one belonging to the extend graph.
		/// </summary>
		public static Node GetHighestNodeAt2dCoordinates(this TacticMapGraph tacticMap, Vector3Int coordinates)
		{
			var coordinates2d = coordinates.Convert2D();
			if (!Node.NodesAt2DCoordinate.TryGetValue(coordinates2d, out List<Node> nodesAt) || nodesAt.IsNullOrEmpty())
				return null;
			Node highestNode       = null;
			int  highestElevation = Int32.MinValue;
			// Boss nodes are compared on full coordinates including z, not on the 2D cell.
			using (tacticMap.PoolBossNodes(out var bossNodes))
			{
				foreach (var node in bossNodes)
				{
					if (node.Coordinates == coordinates)
					{
						return node;
					}
				}
			}
			// Strict greater-than keeps the first node found when several share the top elevation.
			foreach (var node in nodesAt)
			{
				if (tacticMap.NodesHash.Contains(node) && node.Elevation() > highestElevation)
				{
					highestElevation = node.Elevation();
					highestNode      = node;
				}
			}

			// The extend graph is searched only when no main-graph node stood at the cell.
			// highestElevation is still Int32.MinValue at that point, so the second pass starts
			// clean.
			if (highestNode != null)
			{
				return highestNode;
			}
			// The extend graph's nodes are copied into a pooled hash set so each membership test
			// is a hash lookup instead of a list scan.
			using (PoolableHashSet<Node>.Pool(out HashSet<Node> hashExtended))
			{
				using var pooledExtend = tacticMap.ExtendGraph.PoolNodes(out var allExtend);
				hashExtended.AddRange(allExtend);
				foreach (var node in nodesAt)
				{
					if (hashExtended.Contains(node) && node.Elevation() > highestElevation)
					{
						highestElevation = node.Elevation();
						highestNode      = node;
					}
				}
			}

			return highestNode;
		}

		#endregion

		#region Pathfinding Utils

		/// <summary>
		/// Resets pathfinding modifiers. Edges and nodes are unblocked, and nodes lose their
		/// vertical offset and temporary connection. Vehicle heights and boss nodes are then
		/// applied again. The reset has to come first, or it would wipe the reapplied values.
		/// </summary>
		public static void ClearPathModifiers(this TacticMapGraph tacticMap)
		{
			if (tacticMap == null)
				return;

			foreach (Edge edge in tacticMap.Edges)
				edge.Block(false);
			foreach (Node node in tacticMap.Nodes)
			{
				node.SetBlocked(false);
				node.SetVerticalOffset(0);
				node.ClearTempConnexion();
			}

			// An alive, unoccupied vehicle raises its node by its sheet height; occupied or dead
			// vehicles leave the node at offset 0.
			foreach (VehicleInstance vehicle in tacticMap.Vehicles)
			{
				if (vehicle.Alive && !vehicle.Occupied)
					vehicle.CurrentNode.SetVerticalOffset(vehicle.Sheet.Height);
			}

			if (tacticMap.Boss.IsNotNull())
				tacticMap.Boss.SetupNodes(tacticMap);
		}
		
		/// <summary>
		/// A node is free only if it is active and holds none of these: a character (tower nodes
		/// excluded), a boss module, a vehicle, a blocking prisoner, an obstacle, a hole, or an
		/// alive miner. Example: a node holding only a dead miner is free, since TryFindMiner skips
		/// dead ones.
		/// </summary>
		public static bool IsNodeFree(this TacticMapGraph tacticMap, Node node)
		{
			if (node.Deactivated || tacticMap.TryFindCharacterOnNode(node, out _) || tacticMap.TryFindBossModuleOnNode(node, out _)
			                     || tacticMap.TryFindVehicleOnNode(node, out _) || tacticMap.TryFindPrisoner(node, out _)
			                     || tacticMap.HasPropModule<Obstacle>(node)     || tacticMap.HasPropModule<Hole>(node)
			                     || tacticMap.TryFindMiner(node, out _))
				return false;
			return true;
		}
		
		/// <summary>
		/// Returns if a node is free of the entities selected by the given flags. <see cref="ENodeFreeRequestBlockingEntities"/> for details
		/// </summary>
		public static bool IsNodeFree(this TacticMapGraph graph, Node node, ENodeFreeRequestBlockingEntities block)
		{
			// All uses the full check. For any other mask, only the flagged kinds of occupant make
			// the node busy, and node deactivation is not tested.
			if (block == ENodeFreeRequestBlockingEntities.All)
				return graph.IsNodeFree(node);
			// A character blocks when AllCharacters is set, or when its side matches the Player or
			// Enemy flag. A character on a node with a Tower module is not found here at all.
			if (graph.TryFindCharacterOnNode(node, out CharacterInstance character))
			{
				if (block.HasFlag(ENodeFreeRequestBlockingEntities.AllCharacters) || 
				    (character.IsPlayer() && block.HasFlag(ENodeFreeRequestBlockingEntities.Player)) || 
				    (character.IsEnemy() && block.HasFlag(ENodeFreeRequestBlockingEntities.Enemy)))
					 return false;
			}
			// Each remaining kind blocks only when it is present and flagged. For example, a
			// vehicle on the node is ignored unless Vehicle is in the mask.
			if ((graph.TryFindBossModuleOnNode(node, out _) && block.HasFlag(ENodeFreeRequestBlockingEntities.Boss))
			 || (graph.TryFindVehicleOnNode(node, out _)    && block.HasFlag(ENodeFreeRequestBlockingEntities.Vehicle))
			 || (graph.TryFindPrisoner(node, out _)         && block.HasFlag(ENodeFreeRequestBlockingEntities.Prisoner))
			 || (graph.HasPropModule<Obstacle>(node)        && block.HasFlag(ENodeFreeRequestBlockingEntities.Obstacle))
			 || (graph.HasPropModule<Hole>(node)            && block.HasFlag(ENodeFreeRequestBlockingEntities.Hole))
			 || (graph.TryFindMiner(node, out _)            && block.HasFlag(ENodeFreeRequestBlockingEntities.Miner)))
				return false;
			return true;
		}

		/// <summary>
		/// Fills given list with the tiles that belong to given room
		/// </summary>
		/// <remarks> <see cref="TacticMapRoom.FillNodes"/></remarks>
		public static void FillNodesInRoom(this TacticMapRoom room, List<Node> toFill)
		{
			// A room that fails IsNotNull leaves the list untouched.
			if (room.IsNotNull()) room.FillNodes(toFill);
		}

		/// <summary>
		/// Only revealed rooms are searched, in reveal order, and the first that contains the node
		/// wins. Returns null for a missing graph, node or reveal context, or for a node in no
		/// revealed room.
		/// </summary>
		public static TacticMapRoom GetNodeRoom(this TacticMapGraph tacticMap, Node node)
		{
			if (tacticMap == null || node == null || tacticMap.RevealedRoomsContext == null)
				return null;
			foreach (TacticMapRoom revealedRoom in tacticMap.RevealedRoomsContext.RevealedRooms)
			{
				if (revealedRoom.Contains(node))
					return revealedRoom;
			}

			return null;
		}
		
		/// <summary>
		/// Returns the ground position of a node expected to be at certain Dijkstra coordinates.
		/// The given coordinates are expected to belong to the current level's graph.
		/// Using coordinates from different level's graph will cause unexpected behaviour.
		/// </summary>
		public static Vector3 GetNodeGroundPositionForCoordinates(this TacticMapGraph tacticMap, Vector3Int dijkstraCoordinates)
		{
			// Uses the first node as a bridge between Dijkstra coordinates and grid cells. The
			// coordinate difference from that node, with z zeroed, is added to its cell, and the
			// centre of the resulting cell is returned. A missing graph, grid or node list gives
			// Vector3.zero.
			if (tacticMap == null || tacticMap.Grid.IsNull() || tacticMap.Nodes.IsNullOrEmpty())
				return default;
			var referenceNode = tacticMap.Nodes[0];
			var referenceNodeWPosition = referenceNode.Position;
			var referenceNodeCellCoordinates = tacticMap.Grid.WorldToCell(referenceNodeWPosition);
			var dijkstraOffsetedCoordinates  = dijkstraCoordinates - referenceNode.Coordinates;
			dijkstraOffsetedCoordinates =  dijkstraOffsetedCoordinates.SetZ(0);
			// Example: a reference node at coordinates (3,4,1) sits in cell (10,20,0). A request
			// for (5,4,2) gives the difference (2,0,1), which becomes (2,0,0), so the result is
			// cell (12,20,0) and its world centre.
			var referenceNodeOffsetedCoordinates = referenceNodeCellCoordinates + dijkstraOffsetedCoordinates;
			return tacticMap.Grid.GetCellCenterWorld(referenceNodeOffsetedCoordinates);
		}
		
		/// <summary>
		/// Returns if a node has a potential target living in it. This mean, it could contain a character, a destructible, a vehicle, a miner or a boss module.
		/// </summary>
		public static bool HasPotentialTarget(this TacticMapGraph tacticMap, Node node)
		{
			// Checks occupants in a fixed order and stops at the first hit. Unlike IsNodeFree,
			// destructible props count here, while obstacles, holes and prisoners do not.
			if (tacticMap.TryFindCharacterOnNode(node, out CharacterInstance _)) return true;
			if (tacticMap.TryFindBossModuleOnNode(node, out BossModuleInstance _)) return true;
			if (tacticMap.TryFindVehicleOnNode(node, out VehicleInstance _)) return true;
			if (tacticMap.TryFindPropModule(node, out Destructible _)) return true;
			if (tacticMap.TryFindMiner(node, out MinerInstance _)) return true;

			return false;
		}

		/// <summary>
		/// Returns if a list of nodes has a at least one potential target living in it. That means a character, a destructible, a vehicle, a boss module or a miner.
		/// </summary>
		public static bool HasPotentialTargets(this TacticMapGraph tacticMap, List<Node> nodes)
		{
			foreach (var node in nodes)
			{
				if (tacticMap.HasPotentialTarget(node))
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries not yet visited; a node stays only if
		/// IsNodeFree holds for it.
		/// </summary>
		public static void RemoveOccupiedNodes(this TacticMapGraph graph, List<Node> nodes)
		{
			for (int i = nodes.Count-1; i >= 0; i--)
			{
				if (!graph.IsNodeFree(nodes[i]))
					nodes.RemoveAt(i);
			}
		}
		/// <summary>
		/// Inverse of RemoveOccupiedNodes, with the same backward walk; only nodes that fail
		/// IsNodeFree remain.
		/// </summary>
		public static void RemoveFreeNodes(this TacticMapGraph graph, List<Node> nodes)
		{
			for (int i = nodes.Count-1; i >= 0; i--)
			{
				if (graph.IsNodeFree(nodes[i]))
					nodes.RemoveAt(i);
			}
		}
		/// <summary>
		/// Occupied means IsNodeFree is false, so a deactivated node also counts as occupied.
		/// </summary>
		public static PoolableList<Node> PoolOccupiedNodes(this TacticMapGraph graph, List<Node> nodes, out List<Node> occupied)
		{
			var pool = PoolableList<Node>.Pool(out occupied);
			foreach (var node in nodes)
			{
				if (!graph.IsNodeFree(node))
					occupied.Add(node);
			}

			return pool;
		}
		
		/// <summary>
		/// Same test as PoolOccupiedNodes, but appends to a list the caller owns, with no
		/// de-duplication.
		/// </summary>
		public static void FillOccupiedNodes(this TacticMapGraph graph, List<Node> nodes, List<Node> occupied)
		{
			foreach (var node in nodes)
			{
				if (!graph.IsNodeFree(node))
					occupied.Add(node);
			}
		}

		/// <summary>
		/// returns the node position offseted verticaly according to its verticalOffset parameter.
		/// </summary>
		public static Vector3 GetOffsettedPosition(this TacticMapGraph graph, Node node, int verticalOffset)
		{
			// A null graph or node gives Vector3.zero.
			if (graph == null || node == null) return default;
			// Each offset step is half a cell height. Example: with cellSize.y of 1 and
			// verticalOffset of 2, the point rises 1 unit above ElevatedPosition.
			return node.ElevatedPosition + verticalOffset * graph.Grid.cellSize.y / 2f * Vector3.up;
		}

		public static Node Barycentre(this TacticMapGraph graph, List<CharacterInstance> units)
		{
			return units.Barycentre(graph);
		}
		
		/// <summary>
		/// available starts from source.Pool, then loses every node that IsNodeFree rejects.
		/// </summary>
		public static PoolableList<Node> PoolAvailableNodesFromSource(this TacticMapGraph graph, List<Node> source, out List<Node> available)
		{
			var pool = source.Pool(out available);
			graph.RemoveOccupiedNodes(available);
			return pool;
		}
		
		/// <summary>
		/// Returns every graph node not in source, using LINQ Except, which also collapses repeated
		/// entries; a null graph gives an empty list.
		/// </summary>
		public static PoolableList<Node> Except(this TacticMapGraph graph, List<Node> source, out List<Node> invert)
		{
			var pool = PoolableList<Node>.Pool(out invert);
			if (graph != null)
				invert.AddRange(graph.Nodes.Except(source));
			return pool;
		}

		#endregion

		public static IReadOnlyCollection<Node> ReadOnlyNodes(this TacticMapGraph graph) => graph.Nodes;
		
		/// <summary>
		/// Pools every nodes of given graph belonging to given ranges.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="xRange">X values Range</param>
		/// <param name="yRange">Y values Range</param>
		/// <param name="nodes">List on which to fill</param>
		/// <returns>A disposable of your list of nodes</returns>
		public static PoolableList<Node> PoolNodesCoordinatesRange(this TacticMapGraph graph, Vector2Int xRange, Vector2Int yRange, out List<Node> nodes)
		{
			// Keeps nodes whose x and y both pass IsInRange for their range; z is ignored.
			var pool  = PoolableList<Node>.Pool(out nodes);
			foreach (var node in graph.Nodes)
			{
				Vector3Int coordinates = node.Coordinates;
				if (xRange.IsInRange(coordinates.x) && yRange.IsInRange(coordinates.y))
				{
					nodes.Add(node);
				}
			}

			return pool;
		}
		/// <summary>
		/// Pools every nodes of given graph belonging to given ranges.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="zRange">Z values Range (vertical elevation)</param>
		/// <param name="nodes">List on which to fill</param>
		/// <returns>A disposable of your list of nodes</returns>
		public static PoolableList<Node> PoolNodesCoordinatesZRange(this TacticMapGraph graph, Vector2Int zRange, out List<Node> nodes)
		{
			// Filters on z alone, whatever the x and y.
			var pool  = PoolableList<Node>.Pool(out nodes);
			foreach (var node in graph.Nodes)
			{
				Vector3Int coordinates = node.Coordinates;
				if (zRange.IsInRange(coordinates.z))
				{
					nodes.Add(node);
				}
			}

			return pool;
		}

		#region Get Neighbour

		/// <summary>
		/// Takes one step in the direction from each node. Nodes with no neighbour there add
		/// nothing, and a neighbour shared by several inputs is listed once.
		/// </summary>
		public static PoolableList<Node> PoolNeighbours(this TacticMapGraph graph, List<Node> nodes, EDirection direction, out List<Node> neighbours)
		{
			var pool   = PoolableList<Node>.Pool(out neighbours);
			foreach (var node in nodes)
			{
				Node cur = graph.Neighbour(node, direction);
				neighbours.AddNotNullNoDuplicate(cur);
			}

			return pool;
		}
		
		/// <summary>
		/// Fills the list of node's neighbour for given node.
		/// </summary>
		/// <param name="unicity">If true, will make sure the neighbour list only contains one instance of each nodes</param>
		public static void FillNeighbours(this TacticMapGraph graph, Node node, List<Node> neighbours, bool unicity = false)
		{
			// Tries the four directions in the order Right, Up, Left, Down, so results follow that
			// order; a null node adds nothing.
			if (node == null)
				return;

			graph.TryAddNeighbour(node, EDirection.Right, neighbours, unicity);
			graph.TryAddNeighbour(node, EDirection.Up, neighbours, unicity);
			graph.TryAddNeighbour(node, EDirection.Left, neighbours, unicity);
			graph.TryAddNeighbour(node, EDirection.Down, neighbours, unicity);
		}

		/// <summary>
		/// No unicity: the node's neighbours are appended as found.
		/// </summary>
		public static PoolableList<Node> PoolNeighbours(this TacticMapGraph graph, Node node, out List<Node> neighbours)
		{
			var pool = PoolableList<Node>.Pool(out neighbours);
			graph.FillNeighbours(node, neighbours);
			return pool;
		}
		
		/// <summary>
		/// Appends without de-duplication. A node that neighbours two inputs appears twice, and
		/// input nodes can show up as neighbours of each other.
		/// </summary>
		public static PoolableList<Node> PoolNeighbours(this TacticMapGraph graph, List<Node> nodes, out List<Node> neighbours)
		{
			var pool   = PoolableList<Node>.Pool(out neighbours);
			foreach (var node in nodes)
			{
				graph.FillNeighbours(node, neighbours);
			}

			return pool;
		}

		/// <summary>
		/// With unicity, null and already-listed neighbours are skipped; without it, only null is
		/// skipped.
		/// </summary>
		public static void TryAddNeighbour(this TacticMapGraph graph, Node node, EDirection direction, List<Node> list, bool unicity = false)
		{
			var neighbour = node.Neighbour(graph.NavigationGraph, direction);

			if (unicity)
				list.AddNotNullNoDuplicate(neighbour);

			else if (neighbour != null)
				list.Add(neighbour);
		}
		
		/// <inheritdoc cref="Rentetor.ValleLia.Pathfinding.NodeExtensions.DistantNeighbour"/>
		public static Node DistantNeighbour(this TacticMapGraph graph, Node node, EDirection direction, int distance)
		{
			return node.DistantNeighbour(graph.NavigationGraph, direction, distance);
		}
		
		/// <inheritdoc cref="Rentetor.ValleLia.Pathfinding.NodeExtensions.DistantNeighbour"/>
		public static Node DistantNeighbour(this TacticMapGraph graph, Node node, Vector3Int orientedOffset)
		{
			return node.DistantNeighbour(graph.NavigationGraph, orientedOffset);
		}

		/// <summary>
		/// Returns the immediate neighbour (ie, distance = 1) of given node, according to given direction. Neighbour don't account for height difference.
		/// </summary>
		public static Node Neighbour(this TacticMapGraph graph, Node node, EDirection direction)
		{
			return node.Neighbour(graph.NavigationGraph, direction);
		}

		/// <summary>
		/// Returns the distance between tilemap boundaries to given node in given direction.
		/// </summary>
		/// <returns>The distance to tilemap boundaries</returns>
		public static int DistanceToGraphEdge(this TacticMapGraph graph, Node node, EDirection direction)
		{
			// Counts steps until no neighbour exists, and returns the first distance that is
			// missing. Example: with neighbours 1, 2 and 3 steps away but none at 4, the result is
			// 4. A null node gives 0.
			if (node == null)
				return 0;
			int dist = 0;
			Node neighbour = null;
			do
			{
				dist++;
				neighbour = node.DistantNeighbour(graph.NavigationGraph, direction, dist);
			} while (neighbour != null);

			return dist;
		}
		
		/// <summary>
		/// Returns the furthest node of given node in given direction. 
		/// </summary>
		/// <param name="farthest">out node</param>
		/// <returns>true if a farthest node was found.</returns>
		public static bool GetFarthestAlignedNode(this TacticMapGraph graph, Node node, EDirection direction, out Node farthest)
		{
			// Steps one neighbour at a time until none is left. The last node reached is the
			// farthest, or the start node itself when it has no neighbour in that direction.
			farthest = null;
			
			do
			{
				farthest = node;
				node          = node.Neighbour(graph.NavigationGraph, direction);
			} while (node != null);
			
			return farthest != null;
		}
		
		public static Vector3 GetWorldDirectionOffset(this TacticMapGraph graph, EDirection direction)
		{
			return graph.Grid.GetWorldDirectionOffset(direction);
		}
		
		/// <summary>
		/// Measures one grid step in world space as the difference between the world positions of
		/// cell zero and the cell one step away, so it follows the grid's layout and cell size.
		/// </summary>
		public static Vector3 GetWorldDirectionOffset(this Grid grid, EDirection direction)
		{
			var origin  = grid.CellToWorld(Vector3Int.zero);
			var offset = grid.CellToWorld(TilemapGraphComputer.GetCoordinatesOffset(direction));
			return offset - origin;
		}

		#endregion

		/// <summary>
		/// Every input node becomes a key, with a null value when it has no neighbour; a repeated
		/// input node overwrites its own entry.
		/// </summary>
		public static PoolableDictionary<Node, Node> PoolNeighbours(this TacticMapGraph graph, List<Node> nodes, EDirection direction, out Dictionary<Node, Node> neighbours)
		{
			var pool = PoolableDictionary<Node, Node>.Pool(out neighbours);
			foreach (var node in nodes)
			{
				Node cur = graph.Neighbour(node, direction);
				neighbours[node] = cur;
			}

			return pool;
		}
		
		/// <summary>
		/// Unlike DistantNeighbour, this jumps straight to the coordinates distance steps away and
		/// lists every node of this graph at that x,y cell, whatever its elevation, without
		/// visiting the cells in between.
		/// </summary>
		public static PoolableList<Node> PoolDistantNeighbours(this TacticMapGraph graph, Node node, EDirection direction, int distance, out List<Node> neighbours)
		{
			var pool   = PoolableList<Node>.Pool(out neighbours);
			var offset = TilemapGraphComputer.GetCoordinatesOffset(direction, distance);
			var neighbourCoordinates = node.Coordinates + offset;
			graph.FillNodesAt2dCoordinates(neighbourCoordinates, neighbours);
			return pool;
		}
		
		/// <summary>
		/// Scans all nodes for the largest Distance to node. Strict greater-than keeps the first of
		/// equal candidates, and node itself is returned when nothing is farther than 0.
		/// </summary>
		public static Node GetFarthestNodeFrom(this TacticMapGraph graph, Node node)
		{
			int distance = 0;
			Node farthest = node;
			foreach (Node iNode in graph.Nodes)
			{
				var dist = iNode.Distance(node);
				if (dist > distance)
				{
					distance = dist;
					farthest = iNode;
				}
			}

			return farthest;
		}

		/// <remarks>Nodes should be scored with the target in mind, rather than the now character</remarks>
		public static Node GetFarthestNodeFrom(this TacticMapGraph graph, CharacterInstance agent, PathFactory pathFactory, List<CharacterInstance> agents, Predicate<Node> predicate, Func<Node, int> additionalScorer)
		{
			// Scores each unblocked node that passes predicate by the sum of its distances to all
			// agents plus any positive extra score, and returns the highest. Returns null when no
			// candidate scores above 0. pathFactory.ComputeGraph runs for agent before any node is
			// read.
			int distance = 0;
			Node farthest = null;
			pathFactory.ComputeGraph(graph, agent, null);
			foreach (Node iNode in graph.Nodes)
			{
				if (iNode.Blocked || !predicate(iNode))
					continue;

				// Example: distances of 3 and 5 to two agents give 8. An extra score of 2 makes
				// 10, while an extra of -4 is ignored and leaves 8.
				int distSum = 0;
				foreach (var character in agents)
				{
					distSum += iNode.Distance(character.CurrentNode);
				}

				if (additionalScorer != null)
				{
					var added = additionalScorer(iNode);
					if (added > 0)
						distSum += added;
				}
				
				if (distSum > distance)
				{
					distance = distSum;
					farthest = iNode;
				}
			}

			return farthest;
		}

		/// <summary>
		/// Pools all nodes of given graph
		/// </summary>
		/// <returns>Disposable of your list of nodes</returns>
		public static PoolableList<Node> PoolAllNodes(this TacticMapGraph graph, out List<Node> nodes)
		{
			var pool = PoolableList<Node>.Pool(out nodes);
			graph.FillAllNodes(nodes);
			return pool;
		}
		
		/// <summary>
		/// Pools all nodes of given graph plus extended graph.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="nodes">List on which to fill</param>
		/// <returns>A disposable of your list of nodes</returns>
		public static PoolableList<Node> PoolAllNodesWithExtended(this TacticMapGraph graph, out List<Node> nodes)
		{
			// Graph nodes come first, then the extend graph appends its own nodes to the same
			// list.
			var pool = graph.PoolAllNodes(out nodes);
			graph.ExtendGraph.FillNodes(nodes);
			return pool;
		}
		
		/// <summary>
		/// Fils given list with all navigatable nodes of graph
		/// </summary>
		public static void FillAllNodes(this TacticMapGraph graph, List<Node> nodes)
		{
			// A null graph adds nothing; null and duplicate nodes are skipped, including ones
			// already in the list.
			nodes.AddRangeNotNullNoDuplicate(graph?.NodesList);
		}

		/// <summary>
		/// Pools all free of occupying units nodes of given graph.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="nodes">List on which to fill</param>
		/// <returns>A disposable of your list of nodes</returns>
		public static PoolableList<Node> PoolAllNodesAvailable(this TacticMapGraph graph, out List<Node> nodes)
		{
			var pool = PoolableList<Node>.Pool(out nodes);
			graph.FillAllNodesAvailable(nodes);
			return pool;
		}
		
		/// <summary>
		/// Fills list with all free of occupying units nodes of given graph.
		/// </summary>
		public static void FillAllNodesAvailable(this TacticMapGraph graph, List<Node> nodes)
		{
			// Appends every node that IsNodeFree accepts, so deactivated and occupied nodes are
			// left out; no de-duplication against existing entries.
			foreach (var node in graph.Nodes)
			{
				if (graph.IsNodeFree(node))
				{
					nodes.Add(node);
				}
			}
		}

		/// <summary>
		/// Fills given list with the nodes within the agent's movement points distance.
		/// </summary>
		public static void FillNodesInRange(this TacticMapGraph graph, CharacterInstance agent, List<Node> nodesInRange)
		{
			// Compares plain Distance from the agent's node with MovementPoints, inclusive, with
			// no pathing, blocking or deactivation check.
			foreach (Node node in graph.Nodes)
			{
				if (agent.CurrentNode.Distance(node) <= agent.MovementPoints)
				{
					nodesInRange.Add(node);
				}
			}
		}

		/// <summary>
		/// fills given list with nodes within a certain distance from current agent's pos. If check altitude is true, only nodes at same elevation will be picked.
		/// </summary>
		/// <param name="nodesInRange">list to fill</param>
		/// <param name="range">the range between 2 nodes</param>
		/// <param name="checkAltitude">if nodes should be at same elevation as agent's.</param>
		public static void FillNodesInRange(this TacticMapGraph graph, CharacterInstance agent, Vector2Int range, bool checkAltitude, List<Node> nodesInRange)
		{
			graph.FillNodesInRange(agent.CurrentNode, range, checkAltitude, nodesInRange);
		}
		
		/// <inheritdoc cref="FillNodesInRange(Rentetor.ValleLia.TacticMap.TacticMapGraph,Rentetor.ValleLia.TacticMap.CharacterInstance,UnityEngine.Vector2Int,bool,System.Collections.Generic.List{Rentetor.ValleLia.Pathfinding.Node})"/>
		public static void FillNodesInRange(this TacticMapGraph graph, VehicleInstance vehicle, Vector2Int range, bool checkAltitude, List<Node> nodesInRange)
		{
			graph.FillNodesInRange(vehicle.CurrentNode, range, checkAltitude, nodesInRange);
		}

		/// <inheritdoc cref="FillNodesInRange(Rentetor.ValleLia.TacticMap.TacticMapGraph,Rentetor.ValleLia.TacticMap.CharacterInstance,UnityEngine.Vector2Int,bool,System.Collections.Generic.List{Rentetor.ValleLia.Pathfinding.Node})"/>
		public static void FillNodesInRange(this TacticMapGraph graph, Node n, Vector2Int range, bool checkAltitude, List<Node> nodesInRange)
		{
			// Searches this graph's node set only; extended nodes are not included.
			graph.NodesHash.FillNodesInRange(n, range, checkAltitude, nodesInRange);
		}

		/// <inheritdoc cref="FillNodesInRange(Rentetor.ValleLia.TacticMap.TacticMapGraph,Rentetor.ValleLia.TacticMap.CharacterInstance,UnityEngine.Vector2Int,bool,System.Collections.Generic.List{Rentetor.ValleLia.Pathfinding.Node})"/>
		public static void FillNodesInRange(this HashSet<Node> graph, Node n, Vector2Int range, bool checkAltitude, List<Node> nodesInRange)
		{
			// A null centre adds nothing. Altitude is read once from the centre and deactivated
			// nodes are skipped. A node is kept when its Distance passes range.IsInRange, and
			// duplicates are not added.
			if (n == null)
				return;
			var agentHeight = n.GetAltitude();
			foreach (var node in graph)
			{
				if (!node.Deactivated)
				{
					if (!checkAltitude || node.GetAltitude() == agentHeight)
					{
						int dist  = n.Distance(node);
						if (range.IsInRange(dist))
						{
							nodesInRange.AddNotNullNoDuplicate(node);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the lists with available nodes elevated above the ground level
		/// </summary>
		public static void FillAvailableElevatedNodes(this TacticMapGraph graph, List<Node> nodes)
		{
			// Starts from all free nodes, then removes those at elevation 0 or below, walking
			// backwards so removals do not skip entries. Entries already in the list before the
			// call are filtered too.
			graph.FillAllNodesAvailable(nodes);
			for (int i = nodes.Count - 1; i >= 0; i--)
			{
				if (nodes[i].Elevation() <= 0)
				{
					nodes.RemoveAt(i);
				}
			}
		}

		#region Issues

		/// <inheritdoc cref="PropsCache"/>
		public static bool HasProp2D(this TacticMapGraph graph, Node node)
		{
			// Discards the found prop and tile and keeps only the yes or no.
			return graph.HasProp2D(node, out Prop _, out var _);
		}
		
		/// <inheritdoc cref="PropsCache"/>
		public static bool HasProp2D(this TacticMapGraph graph, Node node, out Prop p, out MsTile tile)
		{
			using (PoolableList<Prop>.Pool(out var props))
			{
				// Props are matched on the node's base 2D cell, so props above or below that
				// ground cell count. p and tile come from the first match and are null when there
				// is none.
				PropsCache.FillPropsContainingGroundCoordinates(graph, node.BaseCoordinates.Convert2D(), props);
				p    = props.SafeGet(0);
				tile = p?.Tile;
				return props.Count > 0;
			}
		}

		/// <inheritdoc cref="PropsCache"/>
		public static PoolableList<Prop> PoolPropsContainingNode(this TacticMapGraph graph, Node node, out List<Prop> props)
		{
			var pool = PoolableList<Prop>.Pool(out props);
			graph.FillPropsContainingNode(node, props);
			return pool;
		}

		/// <summary>
		/// Room nodes are pooled only for the filter and released on return; the props list lives
		/// in its own pool handed to the caller.
		/// </summary>
		public static PoolableList<Prop> PoolPropsInRoom(this TacticMapGraph graph, TacticMapRoom room, out List<Prop> props)
		{
			using (room.PoolNodes(out var nodes))
			{
				return graph.PoolPropsOnNodes(nodes, out props);
			}
		}

		/// <summary>
		/// A prop is kept when any of its nodes is among the given nodes; inactive props are not
		/// filtered out here.
		/// </summary>
		public static PoolableList<Prop> PoolPropsOnNodes(this TacticMapGraph graph, List<Node> nodes, out List<Prop> props)
		{
			var pool = PoolableList<Prop>.Pool(out props);
			foreach (var prop in graph.Props)
			{
				if (nodes.ContainsAny(prop.Nodes))
					props.Add(prop);
			}

			return pool;
		}

		/// <summary>
		/// fills active props at node
		/// </summary>
		public static void FillPropsContainingNode(this TacticMapGraph graph, Node node, List<Prop> props)
		{
			// Results from PropsCache are filtered to active props that are in this graph's Props,
			// and each is added once.
			using (PoolableList<Prop>.Pool(out var cached))
			{
				PropsCache.FillPropsContaining(graph, node, cached);
				foreach (Prop prop in cached)
				{
					if (prop.Active && graph.Props.Contains(prop))
						props.AddNotNullNoDuplicate(prop);
				}
			}
		}

		/// <summary>
		/// Unlike FillPropsContainingNode, results are written as PropsCache returns them, with no
		/// active or membership filter.
		/// </summary>
		public static void FillPropsContainingAnyNode(this TacticMapGraph graph, List<Node> nodes, List<Prop> props)
		{
			foreach (var node in nodes)
			{
				PropsCache.FillPropsContaining(graph, node, props);
			}
		}
		
		/// <summary>
		/// Each deactivation helper below ends with CleanDeactivatedProps on the graph after the
		/// props are switched off.
		/// </summary>
		public static void DeactivateProp(this TacticMapGraph graph, Prop prop)
		{
			prop.Deactivate();
			graph.CleanDeactivatedProps();
		}
		
		public static void DeactivateProp(this TacticMapGraph graph, PropModule prop)
		{
			prop.DeactivateProp();
			graph.CleanDeactivatedProps();
		}
		
		/// <summary>
		/// Collects the props overlapping the room's nodes, deactivates them all, then cleans once.
		/// </summary>
		public static void DeactivatePropsInRoom(this TacticMapGraph graph, TacticMapRoom room)
		{
			using var pool = graph.PoolPropsInRoom(room, out var props);
			foreach (var prop in props)
				prop.Deactivate();
			graph.CleanDeactivatedProps();
		}
		
		public static void DeactivateAllProps(this TacticMapGraph graph)
		{
			foreach (var prop in graph.Props)
				prop.Deactivate();
			graph.CleanDeactivatedProps();
		}

		/// <summary>
		/// Takes a prop and its footprint out of navigation. For each node, the edges that
		/// neighbours hold back to it are removed and collected together with the node's own edges;
		/// the node is then deactivated and removed from the graph. clean can be false so batch
		/// callers clean once at the end.
		/// </summary>
		public static void DeactivePropAndItsNodes(this TacticMapGraph graph, Prop prop, bool clean = true)
		{
			prop.Deactivate();
			using var pool = PoolableList<Edge>.Pool(out var edges);
			foreach (var node in prop.Nodes)
			{
				foreach (Edge edge in node.Edges)
				{
					edge.To?.RemoveEdgesToAndFill(node, edges);
				}
				edges.AddRangeNotNullNoDuplicate(node.Edges);
				node.Deactivate(true);
				graph.RemoveNode(node);
			}
			// All collected edges are removed from graph.Edges in one call after every node of the
			// prop has been handled.
			graph.Edges.RemoveRange(edges);
			
			if (clean)
				graph.CleanDeactivatedProps();
		}
		
		/// <summary>
		/// Deactivates each prop without cleaning, then cleans once for the whole batch.
		/// </summary>
		public static void DeactivePropsAndTheirNodes(this TacticMapGraph graph, List<Prop> props)
		{
			foreach (var prop in props)
			{
				graph.DeactivePropAndItsNodes(prop, false);
			}
			
			graph.CleanDeactivatedProps();
		}

		/// <summary>
		/// Same batch as the Prop version, reaching each prop through its module.
		/// </summary>
		public static void DeactivePropsAndTheirNodes<T>(this TacticMapGraph graph, List<T> props) where T : PropModule
		{
			foreach (var prop in props)
			{
				graph.DeactivePropAndItsNodes(prop.Prop, false);
			}
			
			graph.CleanDeactivatedProps();
		}

		/// <summary>
		/// spawns a prop at a given node
		/// </summary>
		/// <param name="tile">props tile used for rendering</param>
		public static Prop SpawnProp(this TacticMapFactory factory, TacticMapGraph graph, PropModuleConfigTable propModuleConfigTable, Tilemap tilemap, MsTile tile, Node node)
		{
			// A deactivated node is reactivated and added back first, so the prop built below sits
			// on a node of the graph.
			if (node.Deactivated)
			{
				node.Reactivate();
				graph.AddNode(node);
			}
			// The tile is placed on the node's cell in the given tilemap before the prop object is
			// built from that tile.
			var coordinates = node.RoundUpAndGetCell(tilemap);
			tilemap.SetTile(coordinates, tile);
			
			// The prop is built from the config table with the graph's navigation graph and node
			// set, then registered on the graph through the factory.
			var prop = propModuleConfigTable.GetProp(factory, graph, null, tilemap, tile, node, 
				graph.NavigationGraph,
				graph.NodesHash);
			factory.AddProp(graph, prop);
			return prop;
		}

		public static Prop SpawnProp(this TacticMapFactory factory, TacticMapGraph graph, Node node, TacticMapRoom room, Tilemap tilemap)
		{
			return factory.SpawnProp(graph, node, room, tilemap);
		}
		
		public static Prop SpawnProp(this TacticMapGraph graph, TacticMapFactory factory, Node node, TacticMapRoom room, Tilemap tilemap)
		{
			return factory.SpawnProp(graph, node, room, tilemap);
		}
		
		public static Prop SpawnProp(this TacticMapGraph graph, TacticMapFactory factory, Node node)
		{
			return factory.SpawnProp(graph, node, null, null);
		}
		
		/// <summary>
		/// Only the tile drawn at the prop origin's cell changes; the prop's Tile field and modules
		/// are left as they were.
		/// </summary>
		public static void ReplacePropVisual(this TacticMapGraph graph, Prop prop, MsTile tile)
		{
			var coordinates = prop.Origin.RoundUpAndGetCell(prop.Tilemap);
			prop.Tilemap.SetTile(coordinates, tile);
		}

		/// <summary>
		///	sets the color of a prop's tile
		/// </summary>
		public static void SetPropColor(this TacticMapGraph graph, Prop prop, Color color)
		{
			// Unity ignores SetColor on a tile whose flags lock its colour, so the flags at that
			// cell are cleared to None first.
			var tilePos = prop.Origin.RoundUpAndGetCell(prop.Tilemap);
			prop.Tilemap.SetTileFlags(tilePos, TileFlags.None);
			prop.Tilemap.SetColor(tilePos, color);
		}
		#endregion
		
		#region Prop Modules

		/// <summary>
		/// Scratch list reused by TryFindPropModule so it does not allocate on each call; created
		/// on first use with room for 10 props.
		/// </summary>
		private static List<Prop> _findPropsCache;
		private static List<Prop> FindPropsCache => _findPropsCache ?? (_findPropsCache = new List<Prop>(10));
		
		/// <summary>
		/// Looks through the props that PropsCache reports at the node and returns the first module
		/// of type T. Returns false with a null result for a null graph or node, or when no prop
		/// has such a module.
		/// </summary>
		public static bool TryFindPropModule<T>(this TacticMapGraph graph, Node node, out T result)
			where T : PropModule
		{
			if (graph == null || node == null)
			{
				result = default;
				return false;
			}
			// Cleared before each fill so props left from an earlier lookup are not searched.
			FindPropsCache.Clear();
			PropsCache.FillPropsContaining(graph, node, FindPropsCache);
			foreach (var prop in FindPropsCache)
			{
				if (prop.TryGetModule(out result))
					return true;
			}
			result = null;
			return false;
		}

		public static bool HasPropModule<T>(this TacticMapGraph graph, Node node)
			where T : PropModule
		{
			return graph.TryFindPropModule(node, out T _);
		}

		/// <summary>
		/// Returns only the handle; the list is still filled and is released by disposing the
		/// handle.
		/// </summary>
		public static PoolableList<T> PoolPropModules<T>(this TacticMapGraph graph) where T: PropModule
		{
			return graph.PoolPropModules<T>(out _);
		}

		public static PoolableList<T> PoolPropModules<T>(this TacticMapGraph graph, out List<T> modules) where T : PropModule
		{
			var pool = PoolableList<T>.Pool();
			modules = pool.List;
			graph.FillPropModules(modules);
			return pool;
		}
		
		/// <summary>
		/// Hash set variant, so a module reported more than once is kept once.
		/// </summary>
		public static PoolableHashSet<T> PoolPropModulesHashset<T>(this TacticMapGraph graph, out HashSet<T> modules) where T : PropModule
		{
			var pool = PoolableHashSet<T>.Pool();
			modules = pool.Set;
			graph.FillPropModules(modules);
			return pool;
		}
		
		/// <summary>
		/// Gathers every module of every active prop at the node, in prop order.
		/// </summary>
		public static PoolableList<PropModule> PoolPropModulesOnNode(this TacticMapGraph graph, Node node, out List<PropModule> modules)
		{
			var pool = PoolableList<PropModule>.Pool(out modules);
			using (graph.PoolPropsContainingNode(node, out var props))
			{
				foreach (var prop in props)
				{
					modules.AddRange(prop.Modules);
				}
			}

			return pool;
		}

		/// <summary>
		/// Room nodes are released when the method returns; only the modules list is handed back.
		/// </summary>
		public static PoolableList<T> PoolPropModulesInRoom<T>(this TacticMapGraph graph, TacticMapRoom room, out List<T> modules)
		{
			using var pool = room.PoolNodes(out var nodes);
			return graph.PoolPropModulesOnNodes(nodes, out modules);
		}

		/// <summary>
		/// Takes at most one module per node, the first that TryFindPropModuleGeneric returns, and
		/// appends without de-duplication. A module whose prop covers three of the nodes is listed
		/// three times.
		/// </summary>
		public static PoolableList<T> PoolPropModulesOnNodes<T>(this TacticMapGraph graph, List<Node> nodes, out List<T> modules)
		{
			var pool = PoolableList<T>.Pool(out modules);
			foreach (var node in nodes)
			{
				if (graph.TryFindPropModuleGeneric(node, out T obs))
				{
					modules.Add(obs);
				}
			}

			return pool;
		}
		
		/// <summary>
		/// Counts through a pooled list that is released before returning.
		/// </summary>
		public static int CountPropModules<T>(this TacticMapGraph graph) where T : PropModule
		{
			using (graph.PoolPropModules<T>(out List<T> modules))
			{
				return modules.Count;
			}
		}
		
		/// <summary>
		/// Fills the list with the prop modules of given type.
		/// </summary>
		public static void FillPropModules<T>(this TacticMapGraph graph, List<T> modules) where T : PropModule
		{
			PropsCache.FillPropModules<T>(graph, modules);
		}
		
		public static void FillPropModules<T>(this TacticMapGraph graph, HashSet<T> modules) where T : PropModule
		{
			PropsCache.FillPropModules<T>(graph, modules);
		}

		/// <summary>
		/// Linear search over Props by UniqueId; returns the first match or null.
		/// </summary>
		public static Prop GetProp(this TacticMapGraph graph, string uniqueId)
		{
			foreach (var prop in graph.Props)
			{
				if (prop.UniqueId == uniqueId)
				{
					return prop;
				}
			}
			return null;
		}

		/// <summary>
		/// Appends, once each, only active props whose Tile is the same instance.
		/// </summary>
		public static void FillPropsWithTile(this TacticMapGraph graph, MsTile tile, List<Prop> props)
		{
			foreach (var prop in graph.Props)
			{
				if (prop.Active && prop.Tile == tile)
				{
					props.AddNotNullNoDuplicate(prop);
				}
			}
		}
				
		/// <summary>
		/// returns the props with given tile.
		/// </summary>
		public static PoolableList<Prop> PoolPropsWithTile(this TacticMapGraph graph, MsTile tile, out List<Prop> props)
		{
			var pool = PoolableList<Prop>.Pool(out props);
			graph.FillPropsWithTile(tile, props);
			return pool;
		}

		/// <summary>
		/// Gathers from every revealed room's instance in reveal order, with no de-duplication.
		/// </summary>
		public static void FillInteractionPoints(this TacticMapGraph tacticMap, List<InteractionPoint> interactionPoints)
		{
			foreach (var room in tacticMap.RevealedRoomsContext.RevealedRooms)
			{
				room.RoomInstance.FillInteractionPoints(interactionPoints);
			}
		}
		
		/// <summary>
		/// Tries to find a terrain alteration of given type at given node.
		/// If found, will reset its turn counter.
		/// </summary>
		public static bool TryClearTerrainAlteration<T>(this TacticMapGraph tacticMap, Node node) where T : ITerrainAlteration
		{
			// If a module of type T is at the node, its turns are reset and true is returned.
			// Otherwise, if any terrain alteration there is a PropModule, it is cleared and its
			// prop deactivated, and false is still returned.
			if (tacticMap.TryFindPropModuleGeneric(node, out T alt))
			{
				alt.ResetTurns();
				return true;
			}
			if (tacticMap.TryFindPropModuleGeneric(node, out ITerrainAlteration terrainAlteration) &&
			    terrainAlteration is PropModule classAlternativeImplem)
			{
				classAlternativeImplem.ClearModule();
				classAlternativeImplem.DeactivateProp();
			}

			return false;
		}

		/// <summary>
		/// A null graph adds nothing; null and duplicate props are skipped.
		/// </summary>
		public static void FillAllProps(this TacticMapGraph tacticMap, List<Prop> props)
		{
			props.AddRangeNotNullNoDuplicate(tacticMap?.Props);
		}

		/// <summary>
		/// removes from list every nodes that contain given PropModule.
		/// </summary>
		public static void RemoveNodesContaining<T>(this TacticMapGraph graph, List<Node> nodes) where T : PropModule
		{
			// Walks backwards so RemoveAt keeps the indices still to visit valid.
			if (graph == null || nodes.IsNullOrEmpty())
				return;
			for (int i = nodes.Count - 1; i >= 0; i--)
			{
				if (graph.TryFindPropModule(nodes[i], out T _))
					nodes.RemoveAt(i);
			}
		}

		/// <summary>
		/// Centre of the prop's footprint, through the node-list Barycentre.
		/// </summary>
		public static Node Barycentre(this TacticMapGraph graph, Prop prop)
		{
			return graph.Barycentre(prop.Nodes);
		}

		public static Node Barycentre(this TacticMapGraph graph, PropModule module)
		{
			return graph.Barycentre(module.Nodes);
		}

        #region  Covers
        /// <summary>
        /// Each cover adds the nodes it covers. The pooled covers list is freed explicitly at the
        /// end rather than through using.
        /// </summary>
        public static void FillCoveredNodes(this TacticMapGraph graph, List<Node> coveredNodes)
        {
            var pool = graph.PoolPropModules(out List<Cover> covers);
            foreach (Cover cover in covers)
                cover.FillCoveredNodes(coveredNodes);
			pool.Free();
        }

        /// <summary>
        /// True as soon as one cover reports the node as covered.
        /// </summary>
        public static bool IsCovered(this TacticMapGraph graph, Node node)
        {
	        using var pool = graph.PoolPropModules(out List<Cover> covers);
            bool result = false;
	        foreach (Cover cover in covers)
	        {
		        if (cover.IsCovered(node))
		        {
			        result = true;
			        break;
		        }
	        }

	        return result;
        }

        public static bool IsCovered(this TacticMapGraph graph, CharacterInstance agent)
        {
	        return graph.IsCovered(agent.CurrentNode);
        }

        /// <summary>
        /// Any obstacle that blocks the line between origin and target is enough; the scan stops at
        /// the first one.
        /// </summary>
        public static bool BlocksLineOfSight(this TacticMapGraph graph, Node origin, Node target)
        {
	        var pool = graph.PoolPropModules(out List<Obstacle> obstacles);
	        bool result = false;
	        foreach (Obstacle obstacle in obstacles)
	        {
		        if (obstacle.BlocksLineOfSight(origin, target))
		        {
			        result = true;
			        break;
		        }
	        }
	        
	        pool.Free();
	        return result;
        }

		/// <summary>
		/// Same scan as BlocksLineOfSight, for vertical blocking at a single node.
		/// </summary>
		public static bool BlocksLineOfSightVertical(this TacticMapGraph graph, Node node)
        {
	        var pool = graph.PoolPropModules<Obstacle>(out var obstacles);
	        bool result = false;
	        foreach (Obstacle obstacle in obstacles)
	        {
		        if (obstacle.BlocksLineOfSightVertical(node))
		        {
			        result = true;
			        break;
		        }
	        }
	        
	        pool.Free();
	        return result;
        }
        
        #endregion
        
        #region Electric Mines

        /// <summary>
        /// returns if given unit is currently in the range of one or many Electric Mines
        /// </summary>
        public static bool IsInElectricMineAoe(this TacticMapGraph graph, CharacterInstance unit, AoeComputer aoeComputer)
        {
	        // A null unit passes a null node on.
	        return graph.IsInElectricMineAoe(unit?.CurrentNode, aoeComputer);
        }

        /// <summary>
        /// Only mines that report an owner are considered. Each such mine's area is computed on
        /// demand, and the pools are released even when true is returned early.
        /// </summary>
        public static bool IsInElectricMineAoe(this TacticMapGraph graph, Node node, AoeComputer aoeComputer)
        {
	        using (graph.PoolPropModules(out List<ElectricMine> electricMines))
	        {
		        foreach (ElectricMine em in electricMines)
		        {
			        if (em.TryGetOwner(graph, out CharacterInstance owner))
			        {
				        using (em.PoolAoeNodes(graph, aoeComputer, out List<Node> nodes))
				        {
					        if (nodes.Contains(node))
						        return true;
				        }
			        }
		        }
	        }
	        return false;
        }
		
        #endregion
		
		#region Generic Modules
		/// <summary>
		/// Range is measured from each prop's origin. Every Interactible module of a matching prop
		/// is appended, with no de-duplication.
		/// </summary>
		public static void FillInteractibleInRange(this TacticMapGraph graph, Node node, Vector2Int range, List<Interactible> interactibles)
		{
			foreach (var prop in graph.Props)
			{
				if (prop.Origin.IsInRange(node, range))
				{
					foreach (PropModule module in prop.Modules)
					{
						if (module is Interactible interactible)
							interactibles.Add(interactible);
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the first Interactible of the first prop in that room whose tile is the same
		/// instance, or null.
		/// </summary>
		public static Interactible GetInteractible(this TacticMapGraph graph, TacticMapRoom room, MsTile tile)
		{
			foreach (var prop in graph.Props)
			{
				if (prop.Room == room && prop.Tile == tile)
				{
					foreach (PropModule module in prop.Modules)
					{
						if (module is Interactible interactible)
							return interactible;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Same search as FillInteractibleInRange but with an int range, stopping at the first
		/// Interactible found.
		/// </summary>
		public static Interactible GetInteractibleInRange(this TacticMapGraph graph, Node node, int range)
		{
			foreach (var prop in graph.Props)
			{
				if (prop.Origin.IsInRange(node, range))
				{
					foreach (PropModule module in prop.Modules)
					{
						if (module is Interactible interactible)
							return interactible;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same as TryFindPropModule, but T need not be a PropModule, so interfaces such as
		/// ITerrainAlteration can be looked up. It uses a pooled list rather than the shared
		/// scratch list.
		/// </summary>
		public static bool TryFindPropModuleGeneric<T>(this TacticMapGraph graph, Node node, out T result)
		{
			if (graph == null || node == null)
			{
				result = default;
				return false;
			}

			using (PoolableList<Prop>.Pool(out var props))
			{
				PropsCache.FillPropsContaining(graph, node, props);
				foreach (var prop in props)
				{
					if (prop.TryGetModuleGeneric(out result))
						return true;
				}
				result = default;
				return false;
			}
		}

		/// <summary>
		/// Returns the number of interactible that are not linked to an additionnal target and are active and active with potential to be used
		/// </summary>
		public static int CountActivableInteractibles(this TacticMapGraph graph)
		{
			// Interactibles are gathered into a hash set so each is counted once. One counts when
			// it is active and can be activated, and either its prop has no
			// IAdditionalTargetsInteractible module or that module reports no additional targets.
			using (graph.PoolPropModulesHashset(out HashSet<Interactible> interactibles))
			{
				int count = 0;
				foreach (var interactible in interactibles)
				{
					if (interactible.Active && interactible.CanBeActivated)
					{
						if (!interactible.Prop.TryGetModuleGeneric(out IAdditionalTargetsInteractible addITarget) || addITarget.AdditionalTargetsCount() <= 0)
						{
							count++;
						}
					}
				}
				return count;
			}
		}
		#endregion
		
		#region Holes

		/// <summary>
		/// A virtual hole is a Hole module that is not a level-design hole; the method below tests
		/// the other case.
		/// </summary>
		public static bool HasVirtualHole(this TacticMapGraph graph, Node node)
		{
			return graph.TryFindPropModule(node, out Hole h) && !h.IsLevelDesignHole();
		}

		public static bool HasLevelDesignHole(this TacticMapGraph graph, Node node)
		{
			return graph.TryFindPropModule(node, out Hole h) && h.IsLevelDesignHole();
		}
		
		/// <summary>
		/// Virtual holes are collected first, then removed as one batch that deactivates their
		/// props and nodes with a single cleanup at the end.
		/// </summary>
		public static void ClearVirtualHoles(this TacticMapGraph graph)
		{
			using (graph.PoolPropModules(out List<Hole> holes))
			{
				using (PoolableList<Hole>.Pool(out var virtualHoles))
				{
					foreach (Hole h in holes)
					{
						if (!h.IsLevelDesignHole())
						{
							virtualHoles.Add(h);
						}
					}

					graph.DeactivePropsAndTheirNodes(virtualHoles);
				}
			}
		}
		
		/// <summary>
		/// Removes nodes that contains a virtual hole from the provided list 
		/// </summary>
		public static void RemoveHoles(this TacticMapGraph graph, List<Node> nodes)
		{
			// Only virtual holes remove a node; nodes over level-design holes stay.
			if (graph == null || nodes.IsNullOrEmpty())
				return;
			for (int i = nodes.Count - 1; i >= 0; i--)
			{
				if (graph.TryFindPropModule(nodes[i], out Hole prop) && !prop.IsLevelDesignHole())
					nodes.RemoveAt(i);
			}
		}

		/// <summary>
		/// An active node always returns false; only deactivation can make this true.
		/// </summary>
		public static bool GameplayDeactivated(this TacticMapGraph graph, Node node)
		{
			//A deactivated node holding a level design hole is not considered deactivated by gameplay.
			if (node.Deactivated)
			{
				if (!graph.HasLevelDesignHole(node))
					return true;
			}

			return false;
		}
		
		#endregion

		#endregion
		#region Characters and Entities
		/// <summary>
		/// Adds the entities on every graph node, then the boss whether or not any of its nodes was
		/// matched, as long as it is not null.
		/// </summary>
		public static PoolableList<IEntity> PoolAllEntities(this TacticMapGraph graph, out List<IEntity> entities)
		{
			var pool = PoolableList<IEntity>.Pool(out entities);
			using (graph.PoolAllNodes(out List<Node> nodes))
				graph.FillEntitiesOnNodes(nodes, entities);

			entities.AddNotNullNoDuplicate(graph?.Boss);
			return pool;
		}
		
		public static void FillEntitiesInRoom(this TacticMapGraph tacticMap, TacticMapRoom room, List<IEntity> entities)
		{
			using (PoolableList<Node>.Pool(out var nodes))
			{
				room.FillNodes(nodes);
				tacticMap.FillEntitiesOnNodes(nodes, entities);
			}
		}
		
		/// <summary>
		/// The result is ordered characters, vehicles, prisoners, miners, then the boss if it
		/// covers any of the nodes. Each kind is matched by its CurrentNode being in the list, so
		/// dead entities still standing on a node are included.
		/// </summary>
		public static void FillEntitiesOnNodes(this TacticMapGraph tacticMap, List<Node> nodes, List<IEntity> entities)
		{
			using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> units))
			{
				using (PoolableList<VehicleInstance>.Pool(out List<VehicleInstance> vehicles))
				{
					using (PoolableList<PrisonerInstance>.Pool(out List<PrisonerInstance> prisoners))
					{
						using (PoolableList<MinerInstance>.Pool(out List<MinerInstance> miners))
						{
							tacticMap.FillUnitsOnNodes(nodes, units);
							tacticMap.FillVehiclesOnNodes(nodes, vehicles);
							tacticMap.FillPOWsOnNodes(nodes, prisoners);
							tacticMap.FillMinersOnNodes(nodes, miners);
				
							entities.AddRangeNotNullNoDuplicate(units);
							entities.AddRangeNotNullNoDuplicate(vehicles);
							entities.AddRangeNotNullNoDuplicate(prisoners);
							entities.AddRangeNotNullNoDuplicate(miners);
				
							if (tacticMap.TryGetBoss(out BossInstance boss))
							{
								if (boss.ContainsAnyNode(nodes))
									entities.AddNotNullNoDuplicate(boss);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// fills given list with all of the entities living on the given nodes.
		/// </summary>
		public static PoolableList<IEntity> PoolEntitiesOnNodes(this TacticMapGraph tacticMap, List<Node> nodes, out List<IEntity> entities)
		{
			var pool = PoolableList<IEntity>.Pool(out entities);
			tacticMap.FillEntitiesOnNodes(nodes, entities);
			return pool;
		}

		/// <summary>
		/// Returns if there is an entity on given node and returns its hp
		/// </summary>
		public static bool TryGetEntityHp(this TacticMapGraph graph, Node node, out int hp)
		{
			// Reports the health of the first alive occupant in the order character, vehicle,
			// miner, boss module, destructible prop, and a vehicle reports its current armour.
			// Dead occupants are passed over, so a corpse on a node with a destructible returns
			// the destructible's HP.
			if (graph.TryFindCharacterOnNode(node, out CharacterInstance character) && character.Alive)
			{
				hp = character.HP;
				return true;
			}
			else if (graph.TryFindVehicleOnNode(node, out VehicleInstance vehicle) && vehicle.Alive)
			{
				hp = vehicle.CurrentArmor;
				return true;
			}
			else if (graph.TryFindMiner(node, out MinerInstance miner) && miner.Alive)
			{
				hp = miner.HP;
				return true;
			}
			else if (graph.TryFindBossModuleOnNode(node, out BossModuleInstance bossModule) && bossModule.Alive)
			{
				hp = bossModule.HealthPoints;
				return true;
			}
			else if (graph.TryFindPropModule(node, out Destructible prop) && prop.Alive)
			{
				hp = prop.CurrentHP;
				return true;
			}
			hp = 0;
			return false;
		}

		/// <summary>
		/// Requires strictly positive health, so an occupant reported at 0 does not count.
		/// </summary>
		public static bool HasKillableEntity(this TacticMapGraph graph, Node node)
		{
			return graph.TryGetEntityHp(node, out var hp) && hp > 0;
		}
		
		/// <summary>
		/// Returns if there is an entity on given node and returns it.
		/// </summary>
		public static bool TryGetEntityOnNode(this TacticMapGraph graph, Node node, out IEntity entity)
		{
			// The single node is wrapped in a list so FillEntitiesOnNodes can be reused; the first
			// entity in its order, characters first, is returned.
			using (PoolableList<Node>.Pool(out var nodes))
			{
				nodes.AddNotNullNoDuplicate(node);
				using (graph.PoolEntitiesOnNodes(nodes, out var entities))
				{
					entity = entities.SafeGet(0);
					return entity != null;
				}
			}
		}

		/// <summary>
		/// Like the IEntity version, but writes each kind to its own list and leaves out the boss.
		/// </summary>
		public static void FillEntitiesInRoom(this TacticMapGraph tacticMap, TacticMapRoom room, List<CharacterInstance> units, List<VehicleInstance> vehicles, List<PrisonerInstance> pows, List<MinerInstance> miners)
		{
			using (PoolableList<Node>.Pool(out var nodes))
			{
				room.FillNodes(nodes);
				tacticMap.FillUnitsOnNodes(nodes, units);
				tacticMap.FillVehiclesOnNodes(nodes, vehicles);
				tacticMap.FillPOWsOnNodes(nodes, pows);
				tacticMap.FillMinersOnNodes(nodes, miners);
			}
		}
		
		/// <summary>
		/// Collects world positions of entities that take up space. Alive characters, vehicles and
		/// miners use their transform. Prisoners that block pathfinding are included whatever their
		/// state. The boss contributes the elevated position of each of its nodes.
		/// </summary>
		public static void FillEntityPositions(this TacticMapGraph graph, List<Vector3> positions)
		{
			if (graph == null)
				return;

			foreach (CharacterInstance agent in graph.Agents)
			{
				if (agent.IsNotNull() && agent.Alive)
				{
					positions.Add(agent.transform.position);
				}
			}
			foreach (VehicleInstance vehicle in graph.Vehicles)
			{
				if (vehicle.IsNotNull() && vehicle.Alive)
				{
					positions.Add(vehicle.transform.position);
				}
			}
			foreach (PrisonerInstance pow in graph.Prisoners)
			{
				if (pow.IsNotNull() && pow.BlockPathfinding)
				{
					positions.Add(pow.transform.position);
				}
			}
			foreach (MinerInstance miner in graph.Miners)
			{
				if (miner.IsNotNull() && miner.Alive)
				{
					positions.Add(miner.transform.position);
				}
			}

			if (graph.Boss != null)
			{
				// GetNodes hands out a pooled list, which is freed once it has been read.
				var list = graph.Boss.GetNodes(graph);
				foreach (Node node in list.List)
				{
					positions.Add(node.ElevatedPosition);
				}

				list.Free();
			}
		}

		public static PoolableList<CharacterInstance> PoolUnitsWithStatus(this TacticMapGraph graph, Status status, out List<CharacterInstance> unitsWithStatus)
		{
			var pool = PoolableList<CharacterInstance>.Pool(out unitsWithStatus);
			graph.FillUnitsWithStatus(status, unitsWithStatus);
			return pool;
		}
		
		/// <summary>
		/// A null graph, no agents or a null status adds nothing; dead units are skipped.
		/// </summary>
		public static void FillUnitsWithStatus(this TacticMapGraph graph, Status status, List<CharacterInstance> unitsWithStatus)
		{
			if (graph == null || graph.Agents.IsNullOrEmpty() || status.IsNull())
				return;
			foreach (var agent in graph.Agents)
			{
				if (agent.Alive && agent.HasStatus(status))
					unitsWithStatus.AddNotNullNoDuplicate(agent);
			}
		}
		
		public static int CountUnitsWithStatus(this TacticMapGraph graph, Status status)
		{
			using (graph.PoolUnitsWithStatus(status, out List<CharacterInstance> units))
				return units.Count;
		}
		
		/// <summary>
		/// Kills every kind found on the node, not just the first: character, vehicle, prisoner and
		/// miner. The character's death is final unless a revive computer is given and allows
		/// revival.
		/// </summary>
		public static void KillEntitiesOnNode(this TacticMapGraph graph, Node node, CanReviveComputer canRevive)
		{
			if (graph.TryFindCharacterOnNode(node, out CharacterInstance unit))
			{
				bool isFinal = canRevive.IsNull() || !canRevive.CanReviveAfterDeath(unit);
				unit.KillImmediate(isFinal);
			}
			if (graph.TryFindVehicleOnNode(node, out VehicleInstance vehicle))
			{
				vehicle.KillImmediate();
			}
			if (graph.TryFindPrisoner(node, out PrisonerInstance pow))
			{
				pow.KillImmediate();
			}
			if (graph.TryFindMiner(node, out MinerInstance miner))
			{
				miner.KillImmediate();
			}
		}

		public static void FillEntitiesOnNode(this TacticMapGraph tacticMap, List<Node> nodes, List<CharacterInstance> units, List<VehicleInstance> vehicles, List<PrisonerInstance> pows, List<MinerInstance> miners)
		{
			tacticMap.FillUnitsOnNodes(nodes, units);
			tacticMap.FillVehiclesOnNodes(nodes, vehicles);
			tacticMap.FillPOWsOnNodes(nodes, pows);
			tacticMap.FillMinersOnNodes(nodes, miners);
		}
		
		/// <summary>
		/// Matches on CurrentNode being in the list, with no alive check. Contains is a linear
		/// search, so the cost grows with agents times nodes.
		/// </summary>
		public static void FillUnitsOnNodes(this TacticMapGraph tacticMap, List<Node> nodes, List<CharacterInstance> units)
		{
			foreach (var unit in tacticMap.Agents)
			{
				if (nodes.Contains(unit.CurrentNode))
					units.AddNotNullNoDuplicate(unit);
			}
		}

		public static PoolableList<CharacterInstance> PoolUnitsOnNodes(this TacticMapGraph tacticMap, List<Node> nodes, out List<CharacterInstance> units)
		{
			var pool = PoolableList<CharacterInstance>.Pool(out units);
			tacticMap.FillUnitsOnNodes(nodes, units);
			return pool;
		}
		public static void FillVehiclesOnNodes(this TacticMapGraph tacticMap, List<Node> nodes, List<VehicleInstance> vehicles)
		{
			foreach (var unit in tacticMap.Vehicles)
			{
				if (nodes.Contains(unit.CurrentNode))
					vehicles.AddNotNullNoDuplicate(unit);
			}
		}
		public static void FillPOWsOnNodes(this TacticMapGraph tacticMap, List<Node> nodes, List<PrisonerInstance> pows)
		{
			foreach (var unit in tacticMap.Prisoners)
			{
				if (nodes.Contains(unit.CurrentNode))
					pows.AddNotNullNoDuplicate(unit);
			}
		}
		
		public static void FillMinersOnNodes(this TacticMapGraph tacticMap, List<Node> nodes, List<MinerInstance> miners)
		{
			foreach (var miner in tacticMap.Miners)
			{
				if (nodes.Contains(miner.CurrentNode))
					miners.AddNotNullNoDuplicate(miner);
			}
		}
		
		/// <summary>
		/// Adds the room's transform first, then the transforms of entities on the room's nodes.
		/// PoolTransforms removes the room transform again when rooms are not wanted.
		/// </summary>
		public static void FillEntitiesTransforms(this TacticMapGraph graph, TacticMapRoom room, List<Transform> transforms)
		{
			transforms.Add(room.transform);
			using (PoolableList<Node>.Pool(out var nodes))
			{
				using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> units))
				{
					using (PoolableList<VehicleInstance>.Pool(out List<VehicleInstance> vehicles))
					{
						using (PoolableList<PrisonerInstance>.Pool(out List<PrisonerInstance> pows))
						{
							using (PoolableList<MinerInstance>.Pool(out List<MinerInstance> miners))
							{
								room.FillNodesInRoom(nodes);
								graph.FillEntitiesOnNode(nodes, units, vehicles, pows, miners);
								FillTransforms(transforms, units, vehicles, pows, miners);
							}
						}
					}
				}
			}
		}
		
		public static PoolableList<Transform> PoolTransforms(this TacticMapGraph graph, out List<Transform> transforms)
		{
			return graph.PoolTransforms(includeRooms: false, out transforms);
		}

		/// <summary>
		/// Collects entities of every revealed room; with includeRooms false, the room transform
		/// that FillEntitiesTransforms just added is removed right after.
		/// </summary>
		public static PoolableList<Transform> PoolTransforms(this TacticMapGraph graph, bool includeRooms, out List<Transform> transforms)
		{
			var pool = PoolableList<Transform>.Pool(out transforms);
			foreach (TacticMapRoom room in graph.RevealedRoomsContext.RevealedRooms)
			{
				graph.FillEntitiesTransforms(room, transforms);
				if (!includeRooms)
				{
					transforms.Remove(room.transform);
				}
			}

			return pool;
		}
		
		public static void FillTransforms(this List<Transform> transforms, List<CharacterInstance> units, List<VehicleInstance> vehicles, List<PrisonerInstance> pows, List<MinerInstance> miners)
		{
			FillTransforms(transforms, units);
			FillTransforms(transforms, vehicles);
			FillTransforms(transforms, pows);
			FillTransforms(transforms, miners);
		}
		
		public static void FillTransforms(this List<Transform> transforms, List<CharacterInstance> units)
		{
			foreach (var unit in units)
			{
				transforms.AddNotNullNoDuplicate(unit.transform);
			}
		}
		public static void FillTransforms(this List<Transform> transforms, List<VehicleInstance> vehicles)
		{
			foreach (var vehicle in vehicles)
			{
				transforms.AddNotNullNoDuplicate(vehicle.transform);
			}
		}

		public static void FillTransforms(this List<Transform> transforms, List<PrisonerInstance> pows)
		{
			foreach (var pow in pows)
			{
				transforms.AddNotNullNoDuplicate(pow.transform);
			}
		}

		public static void FillTransforms(this List<Transform> transforms, List<MinerInstance> miners)
		{
			foreach (var miner in miners)
			{
				transforms.AddNotNullNoDuplicate(miner.transform);
			}
		}
		
		/// <summary>
		/// Gathers, once each, the nodes where the room's characters, vehicles, prisoners and
		/// miners stand.
		/// </summary>
		public static void FillEntitiesNodes(this TacticMapGraph graph, TacticMapRoom room, List<Node> entityNodes)
		{
			using (PoolableList<Node>.Pool(out var nodes))
			{
				using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> units))
				{
					using (PoolableList<VehicleInstance>.Pool(out List<VehicleInstance> vehicles))
					{
						using (PoolableList<PrisonerInstance>.Pool(out List<PrisonerInstance> pows))
						{
							using (PoolableList<MinerInstance>.Pool(out List<MinerInstance> miners))
							{
								room.FillNodesInRoom(nodes);
								graph.FillEntitiesOnNode(nodes, units, vehicles, pows, miners);
								FillEntitiesNodes(entityNodes, units, vehicles, pows, miners);
							}
						}
					}
				}
			}
		}

		public static void FillEntitiesNodes(this List<Node> nodes, List<CharacterInstance> units, List<VehicleInstance> vehicles, List<PrisonerInstance> pows, List<MinerInstance> miners)
		{
			FillNodes(nodes, units);
			FillNodes(nodes, vehicles);
			FillNodes(nodes, pows);
			FillNodes(nodes, miners);
		}
		
		public static void FillNodes(this List<Node> nodes, List<CharacterInstance> units)
		{
			foreach (var unit in units)
			{
				nodes.AddNotNullNoDuplicate(unit.CurrentNode);
			}
		}
		public static void FillNodes(this List<Node> nodes, List<VehicleInstance> vehicles)
		{
			foreach (var vehicle in vehicles)
			{
				nodes.AddNotNullNoDuplicate(vehicle.CurrentNode);
			}
		}

		public static void FillNodes(this List<Node> nodes, List<PrisonerInstance> pows)
		{
			foreach (var pow in pows)
			{
				nodes.AddNotNullNoDuplicate(pow.CurrentNode);
			}
		}

		public static void FillNodes(this List<Node> nodes, List<MinerInstance> miners)
		{
			foreach (var miner in miners)
			{
				nodes.AddNotNullNoDuplicate(miner.CurrentNode);
			}
		}
		
		/// <summary>
		/// firstly checks if there is a unit, then a vehicle, a miner and finally a prisoner.
		/// The first one found is killed immediatly.
		/// </summary>
		public static bool TryKillEntityOnNode(this TacticMapGraph graph, Node node)
		{
			// Unlike KillEntitiesOnNode, later kinds on the same node survive, and a character's
			// death is always final with no revive check.
			if (graph.TryFindCharacterOnNode(node, out CharacterInstance unit))
			{
				unit.KillImmediate(true);
				return true;
			}
			if (graph.TryFindVehicleOnNode(node, out VehicleInstance vehicle))
			{
				vehicle.KillImmediate();
				return true;
			}
			if (graph.TryFindMiner(node, out MinerInstance miner))
			{
				miner.KillImmediate();
				return true;
			}
			if (graph.TryFindPrisoner(node, out var prisoner))
			{
				prisoner.KillImmediate();
				return true;
			}
			return false;
		}
		
		public static PoolableList<Node> PoolNodesWithEnemies(this TacticMapGraph graph, List<Node> candidates, out List<Node> nodesWithEnemies)
		{
			var pool = PoolableList<Node>.Pool(out nodesWithEnemies);
			graph.FillNodesWithEnemies(candidates, nodesWithEnemies);
			return pool;
		}

		/// <summary>
		/// A node counts when it holds a boss module or an enemy character; dead enemies count too,
		/// since TryFindCharacterOnNode has no alive check.
		/// </summary>
		public static void FillNodesWithEnemies(this TacticMapGraph graph, List<Node> candidates, List<Node> nodesWithEnemies)
		{
			if (graph == null || candidates.IsNullOrEmpty())
				return;
			foreach (Node node in candidates)
			{
				if (graph.TryFindBossModuleOnNode(node, out var module) || graph.TryFindEnemyOnNode(node, out var unit))
					nodesWithEnemies.AddNotNullNoDuplicate(node);
			}
		}

		/// <summary>
		/// Searches by unique id. The boss is checked only while HasBoss holds, so a dead boss is
		/// skipped. Characters come next through TryGetCharacter, then characters kept by
		/// destructible props.
		/// </summary>
		public static bool TryGetEntity(this TacticMapGraph graph, string uniqueId, out IEntity entity)
		{
			if (graph.HasBoss() && graph.Boss.UniqueId == uniqueId)
			{
				entity = graph.Boss;
				return true;
			}
			if (graph.TryGetCharacter(uniqueId, out CharacterInstance c))
			{
				entity = c;
				return true;
			}
			
			//Might be a character dead for a while
			using (graph.PoolPropModules(out List<Destructible> destructibles))
			{
				// Destructibles that hold no character are skipped.
				foreach (Destructible destructible in destructibles)
				{
					if (destructible.CharacterInstance.IsNotNull()
					    && destructible.CharacterInstance.UniqueId == uniqueId)
					{
						entity = destructible.CharacterInstance;
						return true;
					}
				}
			}

			entity = null;
			return false;
		}
		#endregion

		#region Vehicles
		/// <summary>
		/// Appends all vehicles, alive or not.
		/// </summary>
		public static void FillVehicles(this TacticMapGraph graph, List<VehicleInstance> vehicles)
		{
			vehicles.AddRange(graph.Vehicles);
		}

		/// <summary>
		/// Returns the first vehicle whose CurrentNode is the node, alive or dead; a null graph or
		/// node gives false.
		/// </summary>
		public static bool TryFindVehicleOnNode(this TacticMapGraph graph, Node node, out VehicleInstance vehicle)
		{
			vehicle = null;
			if (node == null || graph == null)
				return false;
			foreach (VehicleInstance veh in graph.Vehicles)
			{
				if (veh.CurrentNode == node)
				{
					vehicle = veh;
					return true;
				}
			}
			return false;
		}

		public static VehicleInstance GetVehicle(this TacticMapGraph graph, Node node)
		{
			foreach (VehicleInstance veh in graph.Vehicles)
			{
				if (veh.CurrentNode == node)
				{
					return veh;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first matching vehicle in graph order; requested sheets are tested with
		/// Contains, so their order in requestedVehicles gives no priority.
		/// </summary>
		public static bool TryFindEmptyVehicle(this TacticMapGraph graph, IList<VehicleSheet> requestedVehicles, out VehicleInstance vehicle)
		{
			foreach (VehicleInstance veh in graph.Vehicles)
			{
				// Check if the vehicle is alive, among the required vehicles, not occupied and if there are no units on its position
				if (veh.Alive && requestedVehicles.Contains(veh.Sheet) && !veh.Occupied && !graph.TryFindCharacterOnNode(veh.CurrentNode, out _))
				{
					vehicle = veh;
					return true;
				}
			}

			vehicle = null;
			return false;
		}

		/// <summary>
		/// Returns if there is a vehicle and returns the 'best' one depending on given comparer
		/// </summary>
		public static bool TryGetBestVehicle(this TacticMapGraph graph, Comparer<VehicleInstance> comparer, out VehicleInstance vehicle)
		{
			// Works on the pooled list built from graph.Vehicles: dead vehicles are dropped, the
			// rest are sorted with comparer, and the first is returned.
			using(var pool = PoolableList<VehicleInstance>.Pool(graph.Vehicles))
			{
				pool.List.RemoveAll(v => !v.Alive);
				if (pool.List.IsNullOrEmpty())
				{
					vehicle = null;
					return false;
				}
				pool.List.Sort(comparer);
				vehicle = pool.List.SafeGet(0);
				return true;
			}
		}
		#endregion

		#region Characters
		public static bool TryFindCharacterOnNode(this TacticMapGraph graph, Node node, out CharacterInstance character)
		{
			character = null;
			if (node == null || graph == null || graph.Agents == null)
				return false;
			// When the node holds a Tower module no character there is reported, since IsTower
			// looks at that same node; otherwise the first agent on the node is returned, alive or
			// not.
			foreach (CharacterInstance c in graph.Agents)
			{
				//Towers
				if (c.CurrentNode == node && !graph.IsTower(c, out Tower _))
				{
					character = c;
					return true;
				}
			}

			return false;
		}

		public static bool TryFindEnemyOnNode(this TacticMapGraph graph, Node node, out CharacterInstance unit)
		{
			return graph.TryFindCharacterOnNode(node, out unit) && unit.IsEnemy();
		}

		/// <summary>
		/// Unlike TryFindCharacterOnNode, characters on tower nodes are returned too.
		/// </summary>
		internal static CharacterInstance GetCharacterOnNode(this TacticMapGraph graph, Node node)
		{
			foreach (CharacterInstance c in graph.Agents)
			{
				if (c.CurrentNode == node )
					return c;
			}
			return null;
		}

		/// <summary>
		/// Places the agent on the tower origin and links the two together, then draws the agent on
		/// the tower tilemap's sorting layer and order. The agent is handed to the destructible at
		/// the origin if there is one, or added to the graph's agents otherwise.
		/// </summary>
		internal static void InitTower(this TacticMapGraph graph, CharacterInstance agent, Tower tower)
		{
			agent.SetNode(tower.Origin);
			tower.SetCharacterInstance(agent);
			
			//Change Layering
			var propTile = tower.Prop?.Tilemap.GetRenderer();
			if (propTile.IsNotNull())
				agent.View.SetLayerOrder(propTile.sortingLayerID, propTile.sortingOrder);

			if (graph.TryFindPropModule(tower.Origin, out Destructible model))
			{
				model.SetCharacter(agent);
			}
			else
			{
				graph.AddAgent(agent);
			}
		}

		public static bool TryGetCharacter(this TacticMapGraph tacticMap, string uniqueId, out CharacterInstance agent)
		{
			return tacticMap.TryGetCharacter(uniqueId, null, out agent);
		}
		
		public static bool TryGetCharacter(this TacticMapGraph tacticMap, string uniqueId, List<CharacterParty> parties, out CharacterInstance agent)
		{
			// Agents and party instances are merged into a hash set so a unit present in both is
			// checked once; parties may be null or empty.
			using (var pool = PoolableHashSet<CharacterInstance>.Pool(out var hashSet))
			{
				hashSet.AddRangeNotNullNoDuplicate(tacticMap.Agents);
				if (!parties.IsNullOrEmpty())
				{
					foreach (var party in parties)
					{
						hashSet.AddRangeNotNullNoDuplicate(party.AllInstances);
					}
				}
				
				foreach (CharacterInstance unit in hashSet)
				{
					if (unit.UniqueId == uniqueId)
					{
						agent = unit;
						return true;
					}
				}
			}
			
			// The boss's dummy character is the last fallback, so an id belonging to the boss
			// resolves to that character.
			if (tacticMap.TryGetBoss(out BossInstance boss))
			{
				if (boss.DummyCharacter.UniqueId == uniqueId)
				{
					agent = boss.DummyCharacter;
					return true;
				}
			}
			
			agent = null;
			return false;
		}
		
		public static bool TryGetCharacterBySheet(this TacticMapGraph tacticMap, CharacterSheet sheet, out CharacterInstance agent)
		{
			return tacticMap.Agents.TryGetUnitBySheet(sheet, out agent);
		}

		/// <summary>
		/// A missing table, agent or weapon means no. Otherwise mastery is checked against the
		/// agent's own abilities, gathered into a pooled list.
		/// </summary>
		public static bool CanUse(this WeaponMasteryTable weaponMasteryTable, CharacterInstance agent, WeaponSheet weapon)
		{
			if (weaponMasteryTable.IsNull() || agent.IsNull() || weapon.IsNull())
				return false;
			using (PoolableList<Ability>.Pool(out var abilities))
			{
				agent.FillAbilitiesSelf(abilities);
				return weaponMasteryTable.CanUse(weapon, agent.Sheet, abilities);
			}
		}
		
		/// <summary>
		/// A unit counts as a tower when a Tower module sits on its current node.
		/// </summary>
		public static bool IsTower(this TacticMapGraph graph, CharacterInstance unit, out Tower tower)
		{
			return graph.TryFindPropModule(unit.CurrentNode, out tower);
		}

		/// <summary>
		/// A corpse is a character still on the node but not alive; nodes holding a Tower module
		/// never report one.
		/// </summary>
		public static bool HasCorpse(this TacticMapGraph graph, Node node)
		{
			return graph.TryFindCharacterOnNode(node, out var c) && c.Alive == false;
		}

		public static bool TryGetEnemyBySheet(this TacticMapGraph tacticMap, EnemySheet sheet, out CharacterInstance agent)
		{
			return tacticMap.Agents.TryGetUnitBySheet(sheet, out agent);
		}
		#endregion

		#region Target-Related
		/// <summary>
		/// returns if a given unit is a target of the level
		/// </summary>
		public static bool IsTarget(this TacticMapGraph tacticMap, CharacterInstance agent)
		{
			// Targets are rebuilt from the revealed rooms on each call, then searched linearly.
			using (var pool = PoolableList<CharacterInstance>.Pool())
			{
				tacticMap.FillTargets(pool.List);
				return pool.List.Contains(agent);
			}
		}

		/// <summary>
		/// Each revealed room of TilemapGraph appends its targets, with no de-duplication across
		/// rooms.
		/// </summary>
		public static void FillTargets(this TacticMapGraph tacticMap, List<CharacterInstance> toFill)
		{
			foreach (TacticMapRoom room in tacticMap.TilemapGraph.RevealedRooms)
			{
				room.FillTargets(toFill);
			}
		}

		public static int CountTargetsAlive(this TacticMapGraph tacticMap)
		{
			using (tacticMap.PoolTargetsAlive(out var targets))
			{
				return targets.Count;
			}
		}

		public static PoolableList<CharacterInstance> PoolTargetsAlive(this TacticMapGraph tacticMap, out List<CharacterInstance> targets)
		{
			var pool = PoolableList<CharacterInstance>.Pool(out targets);
			tacticMap.FillTargetsAlive(targets);
			return pool;
		}

		/// <summary>
		/// Removes dead targets walking backwards; entries already in toFill before the call are
		/// filtered as well.
		/// </summary>
		public static void FillTargetsAlive(this TacticMapGraph tacticMap, List<CharacterInstance> toFill)
		{
			tacticMap.FillTargets(toFill);
			for (int i = toFill.Count - 1; i >= 0; i--)
			{
				if (!toFill[i].Alive)
				{
					toFill.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Counts targets dead or alive, unlike CountTargetsAlive.
		/// </summary>
		public static int GetTargetsCount(this TacticMapGraph tacticMap)
		{
			if (tacticMap == null)
				return 0;
			using (PoolableList<CharacterInstance>.Pool(out var list))
			{
				tacticMap.FillTargets(list);
				return list.Count;
			}
		}

		/// <summary>
		/// Reference comparison against the graph's LastTarget.
		/// </summary>
		public static bool IsLastTarget(this TacticMapGraph tacticMap, CharacterInstance agent)
		{
			return tacticMap.LastTarget == agent;
		}
		
		public static bool AreAllies(this TacticMapGraph graph, CharacterInstance a, CharacterInstance b)
		{
			if (graph == null || graph.Flow.IsNull())
				return false;
			return graph.Flow.AreAllies(a, b);
		}

		public static bool IsAssist(this TacticMapGraph graph, CharacterInstance unit)
		{
			return graph != null && graph.Flow.IsNotNull() && graph.Flow.PlayerParty.IsAssist(unit);
		}
		
		/// <summary>
		/// Returns a list of the player's units that are still alive (<see cref="CharacterInstance.Alive"/>).
		/// </summary>
		public static PoolableList<CharacterInstance> PoolPlayersAlive(this TacticMapGraph graph, out List<CharacterInstance> players)
		{
			// With a flow and player party, every instance of the party is added without an Alive
			// check. Only the fallback scan over agents filters on Alive and IsPlayer.
			var pooled = PoolableList<CharacterInstance>.Pool(out players);
			if (graph != null)
			{
				if (graph.Flow.IsNotNull() && graph.Flow.PlayerParty.IsNotNull())
				{
					players.AddRange(graph.Flow.PlayerParty.Instances);
				}
				else
				{
					foreach (var agent in graph.Agents)
					{
						if (agent.Alive && agent.IsPlayer())
						{
							players.Add(agent);
						}
					}
				}
			}

			return pooled;
		}
		
		/// <inheritdoc cref="PoolPlayersAlive(TacticMapGraph,out List{CharacterInstance})"/>
		public static Node GetPlayerTeamBarycentre(this TacticMapGraph graph)
		{
			// A null graph gives null; otherwise returns the centre of the units that
			// PoolPlayersAlive returns.
			if (graph == null)
				return null;
			using (graph.PoolPlayersAlive(out var list))
			{
				return list.Barycentre(graph);
			}
		}
		#endregion
		
		#region Bosses

		/// <summary>
		/// A null graph or no boss gives false; otherwise the boss decides which module, if any,
		/// covers the node.
		/// </summary>
		public static bool TryFindBossModuleOnNode(this TacticMapGraph graph, Node node, out BossModuleInstance module)
		{
			module = null;
			if (graph == null || graph.Boss == null)
				return false;
			module = graph.Boss.GetModuleOnNode(graph, node);
			return module != null;
		}

		/// <summary>
		/// finds every remaining boss modules (in element) on the given nodes and write the modules on the given list.
		/// </summary>
		public static void FillBossModuleOnNode(this TacticMapGraph graph, List<Node> nodes, List<BossModuleInstance> modules)
		{
			BossInstance boss = graph.Boss;
			if (boss == null)
				return;
			boss.FillModules(graph, nodes, modules);
		}

		/// <summary>
		/// Resolves the world position to a node with GetNode(position, true), then tests that node
		/// against the boss footprint.
		/// </summary>
		public static BossInstance GetBossOnNode(this TacticMapGraph graph, Vector3 position, out Node node)
		{
			node = graph.GetNode(position, true);
			return graph.GetBossOnNode(node);
		}

		/// <summary>
		/// The boss footprint comes as a pooled list, freed before returning. The result is null
		/// when there is no boss or the node is outside the footprint.
		/// </summary>
		public static BossInstance GetBossOnNode(this TacticMapGraph graph, Node node)
		{
			if (graph.Boss == null)
				return null;
			var list = graph.Boss.GetNodes(graph);
			BossInstance result = null;
			if (list.List.Contains(node))
				result = graph.Boss;
			list.Free();
			return result;
		}
		
		public static bool TryGetBossOnNode(this TacticMapGraph graph, Node node, out BossInstance boss)
		{
			boss = graph.GetBossOnNode(node);
			return boss.IsNotNull();
		}

		/// <summary>
		/// True when any prop node is in the boss footprint. graph.Boss is dereferenced without a
		/// check, so callers need a boss present.
		/// </summary>
		public static bool IntersectsWithBoss(this TacticMapGraph graph, Prop prop)
		{
			var list = graph.Boss.GetNodes(graph);
			bool intersects = false;
			foreach (var node in prop.Nodes)
			{
				if (list.List.Contains(node))
				{
					intersects = true;
					break;
				}
			}
			list.Free();
			return intersects;
		}

		/// <summary>
		/// A boss counts only while it is alive; TryGetBoss does not check Alive.
		/// </summary>
		public static bool HasBoss(this TacticMapGraph graph)
		{
			return graph != null && graph.Boss.IsNotNull() && graph.Boss.Alive;
		}

		public static bool HasBoss(this TacticMapGraph graph, BossSheet boss)
		{
			return graph.TryGetBoss(boss, out var _);
		}

		/// <summary>
		/// True on the first sheet that matches the current boss.
		/// </summary>
		public static bool HasAnyBoss(this TacticMapGraph graph, List<BossSheet> bosses)
		{
			foreach (var boss in bosses)
			{
				if (graph.HasBoss(boss))
					 return true;
			}
			return false;
		}

		public static bool TryGetBossFromSheets(this TacticMapGraph graph, List<BossSheet> sheets, out BossInstance instance)
		{
			foreach (var sheet in sheets)
			{
				if (graph.TryGetBoss(sheet, out instance))
				{
					return true;
				}
			}
			instance = null;
			return false;
		}

		public static bool TryGetBoss(this TacticMapGraph graph, BossSheet sheet, out BossInstance instance)
		{
			return graph.TryGetBoss<BossInstance>(sheet, out instance);
		}
		
		/// <summary>
		/// The boss must be present and built from this exact sheet. When it is not of type TBoss,
		/// instance is null and false is returned.
		/// </summary>
		public static bool TryGetBoss<TBoss>(this TacticMapGraph graph, BossSheet sheet, out TBoss instance) where TBoss : BossInstance
		{
			var boss = graph?.Boss;
			if (sheet.IsNull() || boss.IsNull() || boss.Sheet != sheet)
			{
				instance = null;
				return false;
			}
			instance = boss as TBoss;
			return boss is TBoss;
		}
		
		public static bool TryGetBoss(this TacticMapGraph graph, out BossInstance instance)
		{
			return graph.TryGetBoss<BossInstance>(out instance);
		}
		
		/// <summary>
		/// Any boss of type TBoss, alive or not.
		/// </summary>
		public static bool TryGetBoss<TBoss>(this TacticMapGraph graph, out TBoss instance) where TBoss : BossInstance
		{
			instance = graph?.Boss as TBoss;
			return instance != null;
		}

		/// <summary>
		/// The list is empty when there is no boss.
		/// </summary>
		public static PoolableList<Node> PoolBossNodes(this TacticMapGraph graph, out List<Node> nodes)
		{
			var pool = PoolableList<Node>.Pool(out nodes);
			if (graph.TryGetBoss(out var boss))
			{
				boss.FillNodes(graph, nodes);
			}
			
			return pool;
		}
		#endregion
		#region Special Spawn
		
		/// <summary>
		/// Pools every special spawning points.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="spawnNodes">List on which to fill. Contains nodes belonging to the graph; no offsets are computed.</param>
		/// <returns>A disposable of your list of nodes</returns>
		public static PoolableList<Node> PoolSpecialSpawnPoints(this TacticMapGraph graph, out List<Node> spawnNodes)
		{
			// Returns all special spawns, with occupied points left out.
			return graph.PoolSpecialSpawnPoints(null, false, out spawnNodes);
		}
		/// <summary>
		/// Pools every special spawning points of given special spawn data.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="spawnNodes">List on which to fill. Contains nodes belonging to the graph; no offsets are computed.</param>
		/// <param name="allowOccupiedNodes">If true, spawn points that are already occupied at the time of the request are returned as well</param>
		/// <returns>A disposable of your list of nodes</returns>
		public static PoolableList<Node> PoolSpecialSpawnPoints(this TacticMapGraph graph, SpecialSpawnData data, bool allowOccupiedNodes, out List<Node> spawnNodes)
		{
			// Each spawn's position is turned into a node through GetSpawnNode, and unresolved
			// positions and repeats are dropped. The spawns scratch list is released at the end,
			// and the node list is handed back.
			using var pool       = PoolableList<SpecialSpawn>.Pool(out var spawns);
			var spawnPool = PoolableList<Node>.Pool(out spawnNodes);
			graph.FillSpecialSpawnPoints(data, spawns);
			foreach (SpecialSpawn ss in spawns)
			{
				Node node = graph.GetSpawnNode(ss.position, false, allowOccupiedNodes);
				spawnNodes.AddNotNullNoDuplicate(node);
			}

			return spawnPool;
		}

		public static PoolableDictionary<Node, SpecialSpawn> PoolSpecialSpawnDatas(this TacticMapGraph graph, SpecialSpawnData data, bool allowOccupiedNodes, out Dictionary<Node, SpecialSpawn> spawnNodes)
		{
			using var pool       = PoolableList<SpecialSpawn>.Pool(out var spawns);
			var spawnPool = PoolableDictionary<Node, SpecialSpawn>.Pool(out spawnNodes);
			graph.FillSpecialSpawnPoints(data, spawns);
			foreach (SpecialSpawn ss in spawns)
			{
				Node node = graph.GetSpawnNode(ss.position, false, allowOccupiedNodes);
				// Keyed by node, so when two spawns resolve to one node the later one replaces the
				// earlier.
				spawnNodes.SafeAddOrReplace(node, ss);
			}

			return spawnPool;
		}
		
		/// <summary>
		/// Pools every special spawning points and their directions.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="spawnNodes">Dictionary on which to fill. Contains <see cref="Node"/> belonging to the graph alongside their spawn <see cref="EDirection"/>; no offsets are computed.</param>
		/// <returns>A disposable of your Dictionary of nodes</returns>
		public static PoolableDictionary<Node, EDirection> PoolSpecialSpawnPointDirections(this TacticMapGraph graph, out Dictionary<Node, EDirection> spawnNodes)
		{
			return graph.PoolSpecialSpawnPointDirections(null, false, out spawnNodes);
		}
		
		/// <summary>
		/// Pools every special spawning points and their directions.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="data">will only look for the special spawn points with this specific data. Will get every special spawn points if data null or empty</param>
		/// <param name="spawnNodes">Dictionary on which to fill. Contains <see cref="Node"/> belonging to the graph alongside their spawn <see cref="EDirection"/>; no offsets are computed.</param>
		/// <returns>A disposable of your Dictionary of nodes</returns>
		public static PoolableDictionary<Node, EDirection>
			PoolSpecialSpawnPointDirections(this TacticMapGraph graph, SpecialSpawnData data, out
				Dictionary<Node, EDirection> spawnNodes)
		{
			// Occupied spawn points are left out.
			return graph.PoolSpecialSpawnPointDirections(data, false, out spawnNodes);
		}
		
		/// <summary>
		/// Pools every special spawning points and their directions.
		/// </summary>
		/// <param name="graph">the graph of nodes</param>
		/// <param name="data">will only look for the special spawn points with this specific data. Will get every special spawn points if data null or empty</param>
		/// <param name="spawnNodes">Dictionary on which to fill. Contains <see cref="Node"/> belonging to the graph alongside their spawn <see cref="EDirection"/>; no offsets are computed.</param>
		/// <param name="allowOccupiedNodes">If true, spawn points that are already occupied at the time of the request are returned as well.</param>
		/// <returns>A disposable of your Dictionary of nodes</returns>
		public static PoolableDictionary<Node, EDirection> PoolSpecialSpawnPointDirections(this TacticMapGraph graph, SpecialSpawnData data, bool allowOccupiedNodes, out Dictionary<Node, EDirection> spawnNodes)
		{
			using var pool       = PoolableList<SpecialSpawn>.Pool(out var spawns);
			var spawnPool = PoolableDictionary<Node, EDirection>.Pool(out spawnNodes);
			graph.FillSpecialSpawnPoints(data, spawns);
			foreach (SpecialSpawn ss in spawns)
			{
				Node node = graph.GetSpawnNode(ss.position, false, allowOccupiedNodes);
				// A later spawn on the same node overwrites the direction.
				spawnNodes.SafeAddOrReplace(node, ss.direction);
			}

			return spawnPool;
		}

		/// <summary>
		/// Null data takes every spawn once, skipping nulls. Otherwise, spawns whose data is the
		/// same object are appended, duplicates included. A null graph adds nothing.
		/// </summary>
		public static void FillSpecialSpawnPoints(this TacticMapGraph tacticmap, SpecialSpawnData data, List<SpecialSpawn> spawns)
		{
			if (tacticmap == null)
				return;
			if (data.IsNull())
			{
				spawns.AddRangeNotNullNoDuplicate(tacticmap.AllSpecialSpawns);
				return;
			}
			foreach (var spawn in tacticmap.AllSpecialSpawns)
			{
				if (spawn.data == data)
				{
					spawns.Add(spawn);
				}
			}
		}
		#endregion

		#region BossSpawn

		/// <summary>
		/// The default direction is the reverse of the room's next-room direction. The first spawn
		/// point for the sheet wins, and its own direction replaces the default unless it is
		/// Invalid.
		/// </summary>
		public static bool TryGetBossSpawnPoints(this TacticMapRoom room, BossSheet sheet, out BossSpawn bossSpawn, out EDirection direction)
		{
			using (var pool = PoolableList<BossSpawn>.Pool())
			{
				direction = room.NextRoomDirection.Reverse();

				room.RoomInstance.FillBossSpawnPoints(pool.List);
				foreach (BossSpawn spawn in pool.List)
				{
					if (spawn.boss == sheet)
					{
						if (spawn.direction != EDirection.Invalid)
							direction = spawn.direction;
						bossSpawn = spawn;
						return true;
					}
				}
				bossSpawn = null;
				return false;
			}
		}

		/// <summary>
		/// Only the first revealed room is searched. The node is null when there is no such room,
		/// no spawn point, or no node at its position.
		/// </summary>
		public static bool TryGetBossSpawnNode(this TacticMapGraph graph, out Node node)
		{
			node = null;
			if (graph == null || graph.RevealedRoomsContext.RevealedRooms.IsNullOrEmpty())
				return false;
			BossSpawn spawn = graph.RevealedRoomsContext.RevealedRooms[0].RoomInstance.GetBossSpawnPoint();
			if (spawn == null)
				return false;
			node = graph.GetNode(spawn.position, false);
			return node != null;
		}

		#endregion

		#region Spawning Enemy
		

		public static IEnumerator SpawnEnemy(this TacticMapFactory factory, TacticMapGraph graph, EnemySheet sheet, Node node, EDirection direction, bool isAssist)
		{
			return factory.SpawnEnemy(graph, sheet, node, direction, isAssist);
		}

		
		public static IEnumerator SpawnEnemy(this TacticMapFactory factory, TacticMapGraph graph, EnemySheet sheet, Node node, EDirection direction, int level)
		{
			return factory.SpawnEnemy(graph, sheet, node, direction, level, false);
		}

		public static void AddCharacter(this TacticMapRoom room, CharacterInstance unit)
		{
			room.AddCharacter(unit);
		}
		
		public static EnemyGroupSpawnScope GetEnemySpawnScope(this TacticMapFactory factory)
		{
			return factory.UnitFactory.GetEnemySpawnScope();
		}

		/// <summary>
		/// Appends cannon spawns from every revealed room.
		/// </summary>
		public static void FillCannonSpawnPoint(this TacticMapGraph graph, List<CannonSpawn> spawns)
		{
			if (graph == null)
				return;
			foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
			{
				room.RoomInstance.FillCannonSpawnPoints(spawns);
			}
		}

		/// <summary>
		/// Finds a free Cannon spawn point in which the cannon can be placed.
		/// </summary>
		public static bool TryGetFreeCannonSpawn(this TacticMapGraph graph, List<EDirection> excludedDirections, out Node cannonSpawn, out EDirection cannonDirection)
		{
			// Gathers cannon spawns from the revealed rooms and drops those facing an excluded
			// direction or whose node is missing or not free. One of the rest is picked at random,
			// along with its direction.
			using (PoolableList<CannonSpawn>.Pool(out List<CannonSpawn> spawns))
			{
				using (PoolableList<Node>.Pool(out List<Node> possibleSpawns))
				{
					using (PoolableDictionary<Node, EDirection>.Pool(out Dictionary<Node, EDirection> nodeDirectionById))
					{                        
						graph.FillCannonSpawnPoint(spawns);
						foreach (CannonSpawn spawn in spawns)
						{
							if (excludedDirections.Contains(spawn.direction))
								continue;
							var cannonSpawnNode = graph.GetNode(spawn.position, spawn.isOdd);

							if (cannonSpawnNode == null || !graph.IsNodeFree(cannonSpawnNode))
								continue;

							possibleSpawns.AddNotNullNoDuplicate(cannonSpawnNode);
							// If two spawns share a node, the later direction is kept.
							nodeDirectionById[cannonSpawnNode] = spawn.direction;
						}
						if(possibleSpawns.IsNullOrEmpty())
						{
							cannonSpawn = null;
							// Invalid direction marks failure.
							cannonDirection = EDirection.Invalid;
							return false;
						}

						cannonSpawn = possibleSpawns.Random();
						nodeDirectionById.TryGetValue(cannonSpawn, out cannonDirection);
						return true;
					}
				}
			}
		}
		#endregion

		#region Player Spawn

		public static IEnumerator SpawnAssist(this TacticMapGraph graph, TacticMapFactory factory, CharacterMissionConfig config, Node node, EDirection direction, PoolableWrapper<CharacterInstance> agent)
		{
			return factory.SpawnPlayerAssist(graph, config, direction, node, agent);
		}

		/// <summary>
		/// Pools a list of playerspawns nodes located on the current revealed rooms.
		/// </summary>
		/// <param name="nodes">The node list. Can be the same list than the other <see cref="PoolPlayerSpawnsDirections"/>(<see cref="TacticMapGraph"/>, <see cref="Dictionary{Node, EDirection}"/>)</param>
		public static PoolableList<Node> PoolPlayerSpawns(this TacticMapGraph graph, out List<Node> nodes)
        {
            // Gathers player spawns from every revealed room, passing the room seeds along, and
            // resolves each to a node with occupied ones allowed. It keeps nodes that are free or
            // already hold a player character, so deployed players keep their spawn counted.
            var result = PoolableList<Node>.Pool(out nodes);
            
            using(PoolableList<PlayerSpawn>.Pool(out List<PlayerSpawn> spawns))
			{
				foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
				{
					room.RoomInstance.FillPlayerSpawnPoints(graph.RoomSeeds, spawns);
				}
				foreach (PlayerSpawn spawn in spawns)
				{
					Node node = graph.GetSpawnNode(spawn.position, spawn.isOdd, true);
					if(node != null && (graph.IsNodeFree(node) || (graph.TryFindCharacterOnNode(node, out var c) && c.IsPlayer())))
						nodes.AddNotNullNoDuplicate(node);
				}

				return result;
			}
        }
		/// <summary>
		/// Pools a list of Playetspawn with the <see cref="EDirection"/> assigned to each nodes.
		/// </summary>
		/// <param name="nodes">The node list. Can be the same list than the other <see cref="PoolPlayerSpawnsDirections"/>(<see cref="TacticMapGraph"/>, <see cref="Dictionary{Node, EDirection}"/>)</param>
		public static PoolableDictionary<Node, EDirection> PoolPlayerSpawnsDirections(this TacticMapGraph graph, out Dictionary<Node, EDirection> nodes)
		{
			// Unlike PoolPlayerSpawns, no occupancy test is made, and GetSpawnNode receives false
			// as its last argument. Each node maps to the spawn's overridden direction, and later
			// spawns replace earlier ones.
			var result = PoolableDictionary<Node, EDirection>.Pool(out nodes);
            
            using(PoolableList<PlayerSpawn>.Pool(out List<PlayerSpawn> spawns))
			{
				foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
				{
					room.RoomInstance.FillPlayerSpawnPoints(graph.RoomSeeds, spawns);
				}
				foreach (PlayerSpawn spawn in spawns)
				{
					Node node = graph.GetSpawnNode(spawn.position, spawn.isOdd, false);
					if(node != null)
						nodes[node] = spawn.overridenDirection;
				}

				return result;
			}
		}

		/// <summary>
		/// Counts the nodes PoolPlayerSpawns would return, so the number depends on current
		/// occupancy.
		/// </summary>
		public static int CountPlayerSpawns(this TacticMapGraph graph)
		{
			using (graph.PoolPlayerSpawns(out List<Node> nodes))
				return nodes.Count;
		}

		#endregion
		#region POW
		/// <summary>
		/// Only prisoners that block pathfinding are found; others on the node are ignored.
		/// </summary>
		public static bool TryFindPrisoner(this TacticMapGraph tacticMap, Node node, out PrisonerInstance POW)
		{
			foreach (PrisonerInstance p in tacticMap.Prisoners)
			{
				if (p.CurrentNode == node && p.BlockPathfinding)
				{
					POW = p;
					return true;
				}
			}

			POW = null;
			return false;
		}

		/// <summary>
		/// Returns the first prisoner in graph order that has not been rescued and is within range
		/// of the node.
		/// </summary>
		public static PrisonerInstance GetPrisonerInRange(this TacticMapGraph graph, Node node, int range)
		{
			foreach (var p in graph.Prisoners)
			{
				if (p.Rescued == false && p.CurrentNode.IsInRange(node, range))
					return p;
			}

			return null;
		}

		/// <summary>
		/// Counts rescued prisoners whose sheet is in the table.
		/// </summary>
		public static int GetRescuedPrisonersCount(this TacticMapGraph graph, PrisonerSheetsTable prisoners)
		{
			var result = 0;
			foreach (var p in graph.Prisoners)
			{
				if (p.Rescued && prisoners.Contains(p.Sheet))
					result++;
			}
			return result;
		}
		
		/// <summary>
		/// Counts prisoners not yet rescued that still stand on a node.
		/// </summary>
		public static int GetPrisonersToTRescuedCount(this TacticMapGraph graph)
		{
			var result = 0;
			foreach (var p in graph.Prisoners)
			{
				if (p.Rescued == false && p.CurrentNode != null)
					result++;
			}
			return result;
		}

		/// <summary>
		/// Counts all prisoners of that sheet, whatever their state.
		/// </summary>
		public static int CountPrisoners(this TacticMapGraph graph, PrisonerSheet sheet)
		{
			int result = 0;
			foreach (var prisoner in graph.Prisoners)
			{
				if (prisoner.Sheet == sheet)
					result++;
			}

			return result;
		}
		#endregion
		#region Miners
		
		public static int MinersAliveCount(this TacticMapGraph graph)
		{
			int result = 0;
			foreach (var miner in graph.Miners)
			{
				if (miner.Alive)
					result++;
			}
			return result;
		}
		
		/// <summary>
		/// Total minus alive. Example: 5 miners with 3 alive gives 2.
		/// </summary>
		public static int MinersKilledCount(this TacticMapGraph graph)
		{
			return graph.Miners.Count - graph.MinersAliveCount();
		}

		public static void FillMinersAlive(this TacticMapGraph graph, List<MinerInstance> toFill)
		{
			foreach (var miner in graph.Miners)
			{
				if (miner.Alive)
				{
					toFill.AddNotNullNoDuplicate(miner);
				}
			}
		}
		
		/// <summary>
		/// Dead miners are ignored, so a dead miner's node reads as empty here and in IsNodeFree.
		/// </summary>
		public static bool TryFindMiner(this TacticMapGraph tacticMap, Node node, out MinerInstance miner)
		{
			if (tacticMap == null)
			{
				miner = null;
				return false;
			}
			foreach (MinerInstance m in tacticMap.Miners)
			{
				if (m.Alive && m.CurrentNode == node)
				{
					miner = m;
					return true;
				}
			}

			miner = null;
			return false;
		}
		
		/// <summary>
		/// Checks the character first, then the miner; -1 signals none, unlike the 0 used by
		/// TryGetEntityHp.
		/// </summary>
		public static bool TryGetUnitOrMinerHp(this TacticMapGraph tacticMap, Node node, out int hp)
		{
			if (tacticMap.TryFindCharacterOnNode(node, out CharacterInstance unit)
			    && unit.Alive)
			{
				hp = unit.HP;
				return true;
			}
			if (tacticMap.TryFindMiner(node, out MinerInstance miner)
			    && miner.Alive)
			{
				hp = miner.HP;
				return true;
			}

			hp = -1;
			return false;
		}
		
		/// <summary>
		/// Returns how many miners spawn points exist in the rooms picked by the level's mission.
		/// </summary>
		public static int GetAllMinersCount(this TacticMapGraph tacticMap)
		{
			// Counts miner spawn points in the prefabs of the rooms the mission picked, not miner
			// instances. A missing graph, tilemap graph or mission gives 0.
			TilemapGraph tg    = tacticMap?.TilemapGraph;
			if (tacticMap == null || tg.IsNull())
				return 0;
			MissionSheet mission = tg.Mission;
			if (mission.IsNull())
				return 0;
			var result         = 0;
			using (var pool = PoolableList<string>.Pool())
			{
				mission.FillPickedRooms(pool.List);
				foreach (string room in pool.List)
				{
					// Prefabs are looked up by room name; a name that appears more than once in
					// the picked list is counted again.
					List<MinerSpawn> miners = tg.GetRoomPrefab(room).GetMinerSpawnPoints();
					result += miners.Count;
				}
			}
			return result;
		}
		#endregion

		#region Tilemaps

		/// <summary>
		/// Each revealed room appends tiles of type T found at the node's world position and z.
		/// </summary>
		public static void FillTiles<T>(this TacticMapGraph tacticMap, List<T> tiles, Node node) where T : TileBase
		{
			foreach (var room in tacticMap.TilemapGraph.RevealedRooms)
			{
				room.RoomInstance.FillTiles<T>(tiles, node.Position, node.Coordinates.z);
			}
		}
		
		/// <summary>
		/// includeCosmetic is passed to each room as given.
		/// </summary>
		public static void FillTilemaps(this TacticMapGraph tacticMap, List<Tilemap> tilemaps, Node node, bool includeCosmetic = false)
		{
			foreach (var room in tacticMap.TilemapGraph.RevealedRooms)
			{
				room.RoomInstance.FillTilemaps(tilemaps, node.Position, node.Coordinates.z, includeCosmetic);
			}
		}

		/// <summary>
		/// Returns the first non-cosmetic tilemap at the node whose renderer's sorting layer name
		/// matches. GetComponent is called for each tilemap here rather than going through the
		/// renderer cache.
		/// </summary>
		public static Tilemap GetTilemapByLayer(this TacticMapGraph tacticMap, Node node, string sortingLayer)
		{
			using (var pool = PoolableList<Tilemap>.Pool())
			{
				tacticMap.FillTilemaps(pool.List, node);
				foreach (Tilemap tilemap in pool.List)
				{
					if (tilemap.GetComponent<TilemapRenderer>().sortingLayerName == sortingLayer)
						return tilemap;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Searches all tilemaps of all revealed rooms by object name and returns the first match.
		/// </summary>
		public static Tilemap GetTilemapByName(this TacticMapGraph tacticMap, string name)
		{
			using (var pool = PoolableList<RoomTilemap>.Pool())
			{
				foreach (TacticMapRoom room in tacticMap.RevealedRoomsContext.RevealedRooms)
				{
					pool.List.AddRangeNotNullNoDuplicate(room.RoomInstance.AllTilemaps);
				}
				foreach (RoomTilemap roomTilemap in pool.List)
				{
					if (roomTilemap.name == name)
						return roomTilemap.Tilemap;
				}
			}
			return null;
		}
		
		/// <returns><see cref="GetTilemapByNameOnNode"/>. Any <see cref="Tilemap"/> matching the name even a cosmetic one.</returns>
		public static bool TryGetTilemapByNameOnNode(this TacticMapGraph tacticMap, Node node, string name, out Tilemap tilemap)
		{
			tilemap = tacticMap.GetTilemapByNameOnNode(node, name);
			return tilemap.IsNotNull();
		}
		
		/// <returns>Returns the <see cref="Tilemap"/> of given name at given <see cref="Node"/>'s <see cref="TacticMapRoom"/>. Any <see cref="Tilemap"/> matching the name even a cosmetic
		/// one. If nothing is found, tries to find any <see cref="Tilemap"/> with that name.</returns>
		public static Tilemap GetTilemapByNameOnNode(this TacticMapGraph tacticMap, Node node, string name)
		{
			// The node's own room is searched first, so a name shared across rooms resolves
			// locally; otherwise the first match in any revealed room is used.
			var nRoom = tacticMap.GetNodeRoom(node);
			if (nRoom != null)
			{
				foreach (RoomTilemap roomTilemap in nRoom.RoomInstance.AllTilemaps)
				{
					if (roomTilemap.name == name)
						return roomTilemap.Tilemap;
				}
			}

			return tacticMap.GetTilemapByName(name);
		}
		
		public static bool TryGetSorting(this TacticMapGraph tacticMap, Node node, bool includeCosmetic,out string sortingLayer, out int sortingOrder)
		{
			// There are two caches, one per cosmetic setting, both keyed by node. Only successful
			// lookups are stored, so a node without sorting is recomputed each time.
			var dict = includeCosmetic ? tacticMap.SortingIncludeCosmectic : tacticMap.SortingNoCosmectic;
			if (dict.TryGetValue(node, out var sorting))
			{
				sortingLayer = sorting.layer;
				sortingOrder = sorting.order;
				return true;
			}
			if(tacticMap.GetSorting(node, includeCosmetic, out sortingLayer, out sortingOrder))
			{
				dict[node] = new SSorting() {layer = sortingLayer, order = sortingOrder};
				return true;
			}
			sortingLayer = null;
			sortingOrder = 0;
			return false;
		}
		
		/// <summary>
		/// Candidate tilemaps are those of active props at the node plus room tilemaps there.
		/// Renderers on a Characters layer are left out, the rest are ordered with
		/// SortByRenderingOrder, and the first supplies the layer and order.
		/// </summary>
		private static bool GetSorting(this TacticMapGraph tacticMap, Node node, bool includeCosmetic,out string sortingLayer, out int sortingOrder)
		{
			sortingLayer = null;
			sortingOrder = 0;
			using (PoolableList<Prop>.Pool(out var props))
			{
				using (PoolableList<Tilemap>.Pool(out var tilemaps))
				{
					using (PoolableList<TilemapRenderer>.Pool(out var renderers))
					{
						tacticMap.FillPropsContainingNode(node, props);
						foreach (var prop in props)
						{
							tilemaps.UnityAddNotNullNoDuplicate(prop.Tilemap);
						}
				
						tacticMap.FillTilemaps(tilemaps, node, includeCosmetic);

						
						foreach (Tilemap tilemap in tilemaps)
						{
							var rend = tilemap.GetRenderer();
							if(!rend.sortingLayerName.Contains("Characters")) // unit have the highest priority. That is only 100% certain if they are not in the list
								renderers.Add(rend);
						}
				
						if (!renderers.IsNullOrEmpty())
						{
							renderers.SortByRenderingOrder();
							var renderer = renderers[0];
							sortingLayer = renderer.sortingLayerName;
							sortingOrder = renderer.sortingOrder;
							return true;
						}

						return false;
					}
				}
			}
		}

		/// <returns>
		/// True if there was an empty tile. Even if it there is a base node
		/// </returns>
		public static bool TryGetVirtualDeltaElevation(this TacticMapGraph tacticMap, Node node, out int deltaElevation, out Node baseNode)
		{
			// Finds how far a node sits above the main graph at its x,y cell. A node of the main
			// graph is its own base, with delta 0 and false. Otherwise the base is the main-graph
			// node at the same cell with the smallest non-negative elevation gap; a gap of 0 gives
			// false, and any other outcome true.
			deltaElevation = 0;
			baseNode       = null;
			var                  nodesHash =tacticMap.NodesHash;
			if (nodesHash.Contains(node))
			{
				baseNode = node;
				return false;
			}

			Vector3Int np        = node.Coordinates;
			var              localHeight = node.Elevation();
			// The gap starts at the node's own elevation, the gap to ground, so a base can be no
			// farther below than that.
			deltaElevation = localHeight;
			if (Node.NodesAt2DCoordinate.TryGetValue(np.Convert2D(), out List<Node> nodesAt) && !nodesAt.IsNullOrEmpty())
			{
				foreach (Node n in nodesAt)
				{
					if (nodesHash.Contains(n))
					{
						var elevation = n.Elevation();
						var delta       = localHeight - elevation;
						if (delta == 0)
						{
							deltaElevation = 0;
							baseNode       = n;
							return false;
						}

						// Example: a node at elevation 3, with main nodes at elevations 0 and 2 in
						// that cell, sees gaps of 3 and 1 accepted in turn. It ends with gap 1 and
						// the elevation-2 node as base. A main node at elevation 4 gives a
						// negative gap and is skipped.
						if (delta >= 0 && delta <= deltaElevation)
						{
							deltaElevation = delta;
							baseNode       = n;
						}
					}
				}
			}

			// Also reached with no base when no main node lies at or below; deltaElevation is then
			// the node's own elevation.
			return true;
		}
		
		/// <summary>
		/// Maps each tilemap to its renderer, shared across graphs; created on first use with room
		/// for 1000 entries.
		/// </summary>
		private static Dictionary<Tilemap, TilemapRenderer> _renderers;
		private static Dictionary<Tilemap, TilemapRenderer> Renderers => _renderers ?? (_renderers = new Dictionary<Tilemap, TilemapRenderer>(1000));
		
		private static TilemapRenderer GetRenderer(this Tilemap tilemap)
		{
			if (tilemap.IsNull())
				return null;
			// A cached renderer that fails IsNotNull is fetched again and overwritten.
			if(Renderers.TryGetValue(tilemap, out var r) && r.IsNotNull())
				return r;
			r = tilemap.GetComponent<TilemapRenderer>();
			Renderers[tilemap] = r;
			return r;
		}
		#endregion

		#region Refresh Tilemaps

		public static void ForceRefreshTilemaps(this TacticMapGraph graph)
		{
		}

		public static void ForceRefreshTilemaps(this Room room)
		{
		}

		#endregion

		#region Modifiers
		/// <summary>
		/// A null aoe gives null; a null graph passes a null navigation graph to the pattern.
		/// </summary>
		public static NodeList GetAoeNodes(this TacticMapGraph tacticMap, AoEPatron aoe, Node pivot, EDirection direction)
		{
			return aoe?.GetNodes(tacticMap?.NavigationGraph, pivot, direction);
		}

		public static void FillAoeNodes(this TacticMapGraph tacticMap, AoEPatron aoe, Node pivot, EDirection direction, List<Node> nodes)
		{
			aoe?.FillNodes(tacticMap?.NavigationGraph, pivot, direction, nodes);
		}

		/// <inheritdoc cref="FillAoeNodes"/>
		public static PoolableList<Node> PoolAoeNodes(this TacticMapGraph tacticMap, AoEPatron aoe, Node pivot,
			EDirection direction, out List<Node> nodes)
		{
			var pool = PoolableList<Node>.Pool(out nodes);
			tacticMap.FillAoeNodes(aoe, pivot, direction, nodes);
			return pool;
		}
		#endregion

		#region View
		/// <summary>
		/// Clears the view of tactical map
		/// </summary>
		public static void ClearView(this TacticMapGraph tacticMap)
		{
			// Each view call is skipped when the graph, tilemap graph or view is missing.
			tacticMap?.TilemapGraph?.View?.Clear();
		}
		/// <summary>
		/// Clears all the view elements of tactical map
		/// </summary>
		public static void ClearAllView(this TacticMapGraph tacticMap)
		{
			tacticMap?.TilemapGraph?.View?.ClearAll();
		}
		/// <summary>
		/// Draws all the elements in tacticmap.View
		/// </summary>
		public static void RedrawView(this TacticMapGraph tacticMap)
		{
			tacticMap?.TilemapGraph?.View?.Draw(null);
		}
		#endregion

		#region Camera

		/// <summary>
		/// Returns a "Point of Interest" within a room. If a focus point has been placed by level designer within the room, it will be picked,
		/// otherwise, it will return the geometric barycentre of the room.
		/// </summary>
		public static Node GetFocusNode(this TacticMapRoom room, TacticMapGraph tacticMap)
		{
			return tacticMap.GetFocusNode(room);
		}

		/// <inheritdoc cref="GetFocusNode(Rentetor.ValleLia.TacticMap.TacticMapRoom,Rentetor.ValleLia.TacticMap.TacticMapGraph)"/>
		public static Node GetFocusNode(this TacticMapGraph tacticMap, TacticMapRoom room)
		{
			// A focus point placed in the room wins. Otherwise a warning is logged and the
			// barycentre of the room's nodes is used.
			if (tacticMap == null || room.IsNull() || room.RoomInstance.IsNull())
				return null;
			
			FocusPoint focus = room.RoomInstance.GetFocusPoint();
			if (focus.IsNotNull())
				return tacticMap.GetNode(focus.transform.position, focus.OddElevation);
			
			using (var pool = room.PoolNodes(out var nodes))
			{
				Debug.LogWarning($"Couldn't find a Focus Node for {room.Id}");
				return tacticMap.Barycentre(nodes);
			}
		}
		
		/// <inheritdoc cref="GetFocusNode(Rentetor.ValleLia.TacticMap.TacticMapRoom,Rentetor.ValleLia.TacticMap.TacticMapGraph)"/>
		public static Node GetFocusNode(this TacticMapGraph graph)
		{
			// Uses the first revealed room; when there is none, the room is null and so is the
			// result.
			if (graph == null)
				return null;
			var room = graph.RevealedRoomsContext.RevealedRooms.SafeGet(0);
			return graph.GetFocusNode(room);
		}
		#endregion

		#region Path Display

		/// <summary>
		/// Null propagation skips drawing when the graph, tilemap graph or view is missing.
		/// </summary>
		public static void DrawPath(this TacticMapGraph tacticMap, PathContext path, Node target)
		{
			tacticMap?.TilemapGraph?.View?.Draw(target, path, false);
		}

		public static void DrawSpecialActionPath(this TacticMapGraph tacticMap, SAContext saContext, PathContext path)
		{
			tacticMap?.TilemapGraph?.View?.DrawSpecialActionPath(saContext, path);
		}
		
		public static void DrawSpecialActionPaths(this TacticMapGraph tacticMap, SAContext saContext, List<PathContext> paths)
		{
			tacticMap?.TilemapGraph?.View?.DrawSpecialActionPaths(saContext, paths);
		}

		#endregion

		/// <summary>
		/// Make TilemapUpdate observer ignore any modification to the tilemaps. Must be disposed right after the graph associated is built.
		/// This is done for performance reasons. If not used, tilemap update observer will launch an update for each tile played on the tilemaps in levels.
		/// </summary>
		public static IDisposable BlockViewScope(this TacticMapGraph graph)
		{
			return new SBlockViewScope(graph?.TilemapGraph?.View);
		}

		/// <summary>
		/// TilemapGraph is not null-checked here.
		/// </summary>
		public static bool TryGetBiome(this TacticMapGraph tacticMap, out BiomeSheet biome)
		{
			return tacticMap.TilemapGraph.TryGetBiome(out biome);
		}

		/// <summary>
		/// Returns null when no biome is found; the result of TryGetBiome is dropped.
		/// </summary>
		public static BiomeSheet Biome(this TacticMapGraph tacticMap)
		{

			tacticMap.TryGetBiome(out var biome);
			return biome;
		}

		#region Save
		/// <summary>
		/// Collects what a save needs. Each non-null list gets the graph's entities, with all props
		/// and not only active ones. The boss and the tilemap graph's rooms context come back
		/// through out parameters. A null graph yields nulls and leaves the lists untouched.
		/// </summary>
		public static void Fill(this TacticMapGraph tacticMap,
		                         List<VehicleInstance> vehicles, 
		                         List<DelayedVehicleInvocation> delayedVehicles, 
		                         List<PrisonerInstance> prisoners,
		                         List<MinerInstance> miners,
		                         List<Prop> props,
		                         out BossInstance boss,
		                         out RevealedRoomsContext revealedRooms)
		{
			if (tacticMap == null)
			{
				boss = null;
				revealedRooms = null;
				return;
			}
			vehicles?.      AddRange(tacticMap.Vehicles);
			delayedVehicles?.AddRange(tacticMap.DelayedVehicles);
			prisoners?.     AddRange(tacticMap.Prisoners);
			miners?.        AddRange(tacticMap.Miners);
			props?.AddRange(tacticMap.AllProps);
			boss           =  tacticMap.Boss;
			revealedRooms  = tacticMap.TilemapGraph.RoomsContext;
		}
		
		/// <summary>
		/// Writes details of every <see cref="IEntity"/> living on given <see cref="TacticMapGraph"/>
		/// </summary>
		public static void AppendEntitiesData(this TacticMapGraph graph, StringBuilder builder)
		{
			// Writes one line per entity through Details, in PoolAllEntities order, boss last.
			if (graph == null || builder == null || graph.TilemapGraph == null)
				return;
			using var pool = graph.PoolAllEntities(out var entities);
			foreach (IEntity entity in entities)
			{
				if (entity != null)
					builder.AppendLine(entity.Details());
			}
			
		}

		#endregion
		
		/// <summary>
		/// Returns true if given node is located on an exit <see cref="TacticMapRoom"/>
		/// and that the <see cref="TacticMapRoom"/> has no other valid exit.
		/// Meaning: given node leads to a valid end
		/// </summary>
		public static bool IsFinalExit(this TacticMapGraph graph, Node node)
		{
			// Rejects early unless the node is in ExitZone and rooms are revealed. It then finds
			// the first revealed room listing the node as an exit and checks that no next room
			// exists in that exit's direction.
			if (graph == null 
			    || node == null
			    || graph.TilemapGraph?.RoomsContext == null
			    || graph.TilemapGraph.RoomsContext.RevealedRooms.IsNullOrEmpty()
			    || !graph.ExitZone.Contains(node))
				return false;
			
			var revealedRooms = graph.TilemapGraph.RevealedRooms;
			TacticMapRoom room = null;
			var foundExitDir = EDirection.Invalid;
			foreach (var possible in revealedRooms)
			{
				if (possible.HasExitNode(node, out foundExitDir))
				{
					room = possible;
					break;
				}
			}

			return room.IsNotNull() && !graph.TilemapGraph.HasNextRoomDirection(room, foundExitDir, out var _);
		}
		
		#region Destruction Timer


		public static bool HasExitZone(this TacticMapFlowManager flow, TacticMapRoom room,
		                               EDirection requestedDirection)
		{
			// A room exit facing the requested way matches directly. An exit zone with no
			// direction matches when the next-room direction resolved from Invalid equals the
			// request.
			if (room.HasExitZone(requestedDirection))
				return true;
			return room.HasExitZone(EDirection.Invalid)
			       && flow.TilemapGraph.HasNextRoomDirection(room, EDirection.Invalid, out var direction)
			       && direction == requestedDirection;
		}
		
		public static bool HasExitTimer(this TacticMapFlowManager flow, Node node, out int turnsLeft)
		{
			// Before the flow starts, the turn counts as 1.
			var currentTurn = flow.HasStarted ? flow.Turns : 1;
			return HasExitTimer(flow.TacticMap, node, currentTurn, out turnsLeft);
		}
		
		public static bool HasExitTimer(this TacticMapFlowManager flow, TacticMapRoom room, EDirection direction, out int turnsLeft)
		{
			var currentTurn = flow.HasStarted ? flow.Turns : 1;
			return HasExitTimer(flow.TacticMap, room, direction, currentTurn, out turnsLeft);
		}

		/// <summary>
		/// Resolves the exit direction from the node's room; a node that is not an exit has no
		/// timer.
		/// </summary>
		private static bool HasExitTimer(this TacticMapGraph tacticMap, Node node, int currentTurn, out int turnsLeft)
		{
			turnsLeft = -1;
			var room = tacticMap != null ? tacticMap.GetNodeRoom(node) : null;
			if(room.IsNull() || !room.HasExitNode(node, out var direction))
				return false;
			return HasExitTimer(tacticMap, room, direction, currentTurn, out turnsLeft);
		}
		
		private static bool HasExitTimer(this TacticMapGraph tacticMap, TacticMapRoom room, EDirection direction, int currentTurn, out int turnsLeft)
		{
			turnsLeft = -1;
			if (room.IsNull())
				return false;
			// An undirected request is resolved to the room's next-room direction; if there is
			// none, there is no timer.
			if (direction == EDirection.Invalid && !tacticMap.TilemapGraph.HasNextRoomDirection(room, EDirection.Invalid, out direction))
				return false;
			
			if (!room.TryGetTurnsCountBeforeAutomaticReveal(direction, out var a))
				return false; 
			
			var offset = tacticMap.GetTurnOfReveal(room);
			// Turns left count from the turn the room was revealed. Example: reveal after 5 turns,
			// room revealed on turn 2, current turn 4 gives 5 - 4 + 2 = 3. A negative value
			// returns false, while turnsLeft still holds it.
			turnsLeft = a - currentTurn + offset;

			return turnsLeft >= 0;
		}

		#endregion
		
		#region Exit

		/// <summary>
		/// Collects exit zone nodes of every revealed room, in all directions.
		/// </summary>
		public static void FillExits(this TacticMapGraph graph, List<Node> exits)
		{
			foreach (var room in graph.RevealedRoomsContext.RevealedRooms)
			{
				room.FillExitZoneNodes(exits, EDirection.Invalid, false);
			}
		}
		
		/// <returns><see cref="TacticMapRoom.HasExitNode"/></returns>
		public static bool HasExit(this TacticMapGraph graph, Node node, out TacticMapRoom from, out
			EDirection direction)
		{
			// from and direction are reset first, so callers see Invalid on any early failure.
			from      = null;
			direction = EDirection.Invalid;
			if (graph == null || node == null)
				return false;
			from = graph.GetNodeRoom(node);
			if (from.IsNull() || !from.HasExitNode(node, out direction))
				return false;
			return true;
		}
		
		#endregion
		
		#region Room Destructions
		
		public static bool FillRoomsWithFixedDuration(this TacticMapFlowManager flow, Dictionary<TacticMapRoom, int> durations)
		{
			return flow.TacticMap.FillRoomsWithFixedDuration(flow, durations);
		}

		/// <summary>
		/// Writes the remaining turns for each revealed room with a fixed duration, using the same
		/// formula as the exit timers: duration minus current turn plus turn of reveal. Returns
		/// true if any room had one; entries for other rooms stay.
		/// </summary>
		public static bool FillRoomsWithFixedDuration(this TacticMapGraph graph, TacticMapFlowManager flow, Dictionary<TacticMapRoom, int> durations)
		{
			if (graph == null || graph.RevealedRoomsContext == null)
				return false;
			var rooms = graph.RevealedRoomsContext.RevealedRooms;
			var currentTurn = flow.HasStarted ? flow.Turns : 1;
			var any = false;
			foreach (var room in rooms)
			{
				if (room.RoomInstance.TryGetDurationInTurns(out int duration))
				{
					int turnOfReveal = graph.GetTurnOfReveal(room);
					int value        = duration - currentTurn + turnOfReveal;
					durations[room] = value;
					any             = true;
				}
			}
			return any;
		}

		/// <summary>
		/// A room with 1 or fewer turns left, including negative values, counts as about to drop;
		/// the result is true when the node is among its nodes.
		/// </summary>
		public static bool IsInRoomAboutToDrop(this TacticMapFlowManager flow, Node node)
		{
			if(node == null || flow.IsNull())
				return false;
			using (PoolableDictionary<TacticMapRoom, int>.Pool(out var durations))
			{
				if (!flow.FillRoomsWithFixedDuration(durations))
					return false;
				foreach (var kvp in durations)
				{
					if (kvp.Value <= 1)
					{
						using (kvp.Key.PoolNodes(out var nodes))
						{
							if (nodes.Contains(node))
								return true;
						}
					}
				}

				return false;
			}
		}

		public static int GetTurnOfReveal(this TacticMapGraph graph, TacticMapRoom room)
		{
			return graph.TilemapGraph.GetTurnOfReveal(room);
		}
		#endregion
		
		#region Reinforcements

        /// <summary>
        /// Populates given list of nodes at given position. You can specify the distance within it will look for nodes.
        /// Takes in account extend graph when given.
        /// </summary>
        /// <param name="position">the position in world (will be evaluated in Dijkstra coordinates)</param>
        /// <param name="nodes">List on which to Fill</param>
        /// <param name="maxDist">Maximum distance from position to still retrieve the node</param>
        public static void FillNodesAtPosition(this TacticMapGraph graph, ExtendGraphContext extend,Vector3 position, List<Node> nodes, float maxDist)
        {
	        // Without extend data the main graph search is used. Otherwise main and extend nodes
	        // are merged into one pooled list and searched together.
	        if (extend.IsNullOrEmpty())
	        {
		        graph.FillNodesAtPosition(position, nodes, maxDist);
		        return;
	        }
            
	        using (PoolableList<Node>.Pool(out var allNodes))
	        {
		        graph.FillAllNodes(allNodes);
		        extend.FillNodes(allNodes);
		        allNodes.FillNodesAtPosition(position, nodes, maxDist);
	        }
        }
        
        /// <summary>
        /// Attemps to retrieve a node at given coordinates. 
        /// Will not create any node if the node doesnt exists.
        /// Uses extend graph
        /// </summary>
        /// <param name="coordinate">the dijkstra coordinates</param>
        /// <param name="node">out node</param>
        /// <returns>True if the node already existed, false otherwise</returns>
        public static bool TryGetNodeByCoordinate(this TacticMapGraph graph, ExtendGraphContext extend, Vector3Int coordinate, out Node node)
        {
	        // Searches the main graph first, then the extend context.
	        node = graph.GetNodeByCoordinates(coordinate);
	        if (node != null)
		        return true;
	        return extend.TryGetNode(coordinate, out node);
        }
        
        /// <summary>
        /// Attemps to retrieve a node at given coordinates.
        /// If the node doesnt exists:	<br/>
        ///		- will first attempt to find it on global graph extend, if not ;<br/>
        ///		- will then create a node at given position and returns it
        /// If the node doesnt exists, this function will create it and add it to the extended graph
        /// </summary>
        /// <param name="coordinate">the dijkstra coordinates</param>
        /// <param name="node">out node; guaranteeed to be non null</param>
        /// <returns>True if the node already existed, false otherwise</returns>
        public static bool TryGetOrCreateNodeAtCoordinates(this TacticMapGraph graph, ExtendGraphContext extend, Vector3Int coordinate, out Node node)
        {
	        // Lookup order: main graph, then the given extend, then the global ExtendGraph
	        // (copying a hit into the given extend), and only then a new node. Returns false only
	        // when a node was created.
	        if (graph.TryGetNodeByCoordinate(extend, coordinate, out node))
		        return true;
	        if (extend != graph.ExtendGraph &&graph.TryGetNodeByCoordinate(graph.ExtendGraph, coordinate, out node))
	        {
		        extend.AddNode(node);
		        return true;
	        }
	        node = graph.CreateNodeAtCoordinate(extend, coordinate);
	        graph.ExtendGraph.AddNode(node);
	        return false;
        }
        
        /// <summary>
        /// Attemps to retrieve a node at given elevation.
        /// The elevation needs to be a valid elevation; ie, non negative
        /// If the node doesnt exists, this function will create it and add it to the extended graph
        /// </summary>
        /// <param name="elevation">the elevation to look at</param>
        /// <param name="elevatedNode">out node</param>
        /// <returns>True if the node already existed, false otherwise</returns>
        public static bool TryGetOrCreateNodeAtElevation(this TacticMapGraph graph, ExtendGraphContext extend, Node node, int elevation, out Node elevatedNode)
        {
	        // Keeps the node's x and y and replaces z with elevation.
	        return TryGetOrCreateNodeAtCoordinates(graph, extend, node.Coordinates.SetZ(elevation), out elevatedNode);
        }
        
        /// <summary>
        /// Creates a new node and adds it to the extended graph.
        /// </summary>
        public static Node CreateNodeAtCoordinate(this TacticMapGraph graph, ExtendGraphContext extend, Vector3Int coordinate)
        {
	        // The world position comes from the ground cell at z 0 and is flattened to z 0, while
	        // the node keeps the full coordinate with its elevation.
	        var c = coordinate.SetZ(0);
	        var node = new Node(graph.GetNodeGroundPositionForCoordinates(c).SetZ(0), coordinate);
	        extend.AddNode(node);
	        return node;
        }
        
        /// <summary>
        /// Fills the given list with the coordinates.z node (and nodes) in range on the left, right, up and down.
        /// Will return node at the same z coordinates or above.
        /// coordinates.y increasing toward up
        /// </summary>
        /// <param name="agent">center of search</param>
        /// <param name="range">x == z, y == up, -y == down</param>
        /// <param name="nodesInRange">list to fill</param>
        public static void FillOrCreateNodesInRangeAtSameElevation(this TacticMapGraph graph, ExtendGraphContext extend, CharacterInstance agent, Vector2Int range, List<Node> nodesInRange)
        {
	        graph.FillOrCreateNodesInRangeAtSameElevation(extend, agent.CurrentNode, range,
		        nodesInRange);
        }
        
        /// <summary>
        /// Fills the given list with the coordinates.z node (and nodes) in range on the left, right, up and down.
        /// Will return node at the same z coordinates or above.
        /// coordinates.y increasing toward up
        /// </summary>
        /// <param name="n">center of search</param>
        /// <param name="range">x == z, y == up, -y == down</param>
        /// <param name="nodesInRange">list to fill</param>
        public static void FillOrCreateNodesInRangeAtSameElevation(this TacticMapGraph graph, ExtendGraphContext extend, Node n, Vector2Int range, List<Node> nodesInRange)
        {
	        // Gathers main-graph nodes in range at any altitude. Nodes above the centre's altitude
	        // are dropped and equal ones kept. Lower ones are replaced by a node at the centre's
	        // elevation over the same x,y, found or created, which can add nodes to the extend
	        // graphs.
	        var baseAltitude = n.Elevation();
	        var agentHeight  = n.GetAltitude();
	        using (PoolableList<Node>.Pool(out List<Node> standardGraphInRange))
	        {
		        graph.NodesHash.FillNodesInRange(n, range, false, standardGraphInRange);
		        foreach (Node node in standardGraphInRange)
		        {
			        var nodeAltitude = node.GetAltitude();
			        if (nodeAltitude > agentHeight)
				        continue;
			        if (nodeAltitude == agentHeight)
			        {
				        nodesInRange.Add(node);
			        }
			        else
			        {
				        graph.TryGetOrCreateNodeAtElevation(extend, node, baseAltitude, out var elevatedNode);
				        nodesInRange.Add(elevatedNode);
			        }
		        }
	        }
        }
        /// <summary>
        /// Returns true if given node isnt part of the main graph, but is part of the extended graph
        /// </summary>
        public static bool IsExtendedNode(this TacticMapGraph graph, Node node)
        {
	        // Any node outside the main node set counts, whether or not the extend graph holds it.
	        return !graph.NodesHash.Contains(node);
        }
        
        /// <summary>
        /// Tries to find a node at same coordinates on the main graph, and returns true if there is one.
        /// </summary>
        public static bool TryGetNodeNotExtendedAtCoordinates(this TacticMapGraph graph, Node node, out Node result)
        {
	        // A main node is returned as is; an extended one is replaced by the main-graph node at
	        // its coordinates, if there is one.
	        if (!graph.IsExtendedNode(node))
	        {
		        result = node;
		        return true;
	        }
	        result = graph.GetNodeByCoordinates(node.Coordinates);
	        return result != null && !graph.IsExtendedNode(result);
        }
        
        /// <summary>
        /// Removes any nodes from the extended graph if a node at same coordinates exists in the main graph.
        /// </summary>
        public static void ClearExtendedDuplicates(this TacticMapGraph graph)
        {
	        if (graph == null || graph.ExtendGraph == null)
		        return;
	        // Iterates a pooled copy, since nodes are removed from the extend graph during the
	        // loop; each removed duplicate is also deactivated.
	        using (PoolableList<Node>.Pool(out var extendedNodes))
	        {
		        graph.ExtendGraph.FillNodes(extendedNodes);
		        foreach (Node node in extendedNodes)
		        {
			        if (graph.TryGetNodeNotExtendedAtCoordinates(node, out var main))
			        {
				        graph.ExtendGraph.RemoveNode(node);
				        node.Deactivate(true);
			        }
		        }
	        }
        }
        #endregion
        
        #region Reinforcements Computing
        /// <summary>
        /// A null graph or tilemap graph gives null.
        /// </summary>
        public static MissionSheet Mission(this TacticMapGraph graph)
        {
	        if (graph == null || graph.TilemapGraph.IsNull())
		        return null;
	        return graph.TilemapGraph.Mission;
        }
        
		/// <returns> How many enemy characters are still alive on the map </returns>
		public static int EnemiesAlive(this TacticMapGraph graph)
		{
			// Counts alive enemies among the agents.
			if (graph == null)
				return 0;
			int alive = 0;
			foreach (var c in graph.Agents)
			{
				if (c.Alive && c.IsEnemy())
					alive ++;
			}
			return alive;
		}
		
		/// <summary>
		/// Turns the reinforcement spawn points of every revealed room into nodes, excluding
		/// occupied ones, with nulls and repeats dropped. spawns is filled by reference and
		/// released after each room.
		/// </summary>
		public static PoolableList<Node> PoolAvailableReinforcementNodes(this TacticMapGraph graph, out List<Node> nodes)
		{
			var pool = PoolableList<Node>.Pool(out nodes);
			List<EnemyReinforcementSpawnPoint> spawns = default;
			if (graph != null)
			{
				foreach (TacticMapRoom room in graph.RevealedRoomsContext.RevealedRooms)
				{
					using (room.RoomInstance.PoolReinforcementSpawnPoints(ref spawns))
					{
						foreach (EnemyReinforcementSpawnPoint spawn in spawns)
						{
							Node nodeSpawn = graph.GetSpawnNode(spawn.transform.position, false, false);
							nodes.AddNotNullNoDuplicate(nodeSpawn);
						}
					}
				}
			}

			return pool;
		}

		/// <summary>
		/// Returns if a config can be retrieved from current room. Fills @config if so.
		/// </summary>
		public static bool TryGetReinforcementsConfig(this TacticMapGraph graph, out EnemyReinforcementsConfig config)
		{
			// The first revealed room with a config wins, using the room seeds; otherwise the
			// mission's config is used. No mission means no config.
			if (graph == null)
			{
				config = null;
				return false;
			}

			foreach (TacticMapRoom room in graph.RevealedRoomsContext.RevealedRooms)
			{
				if (room.RoomInstance.TryGetReinforcementsConfig(graph.RoomSeeds, out config))
					return true;
			}
			if (graph.Mission().IsNull())
			{
				config = null;
				return false;
			}

			return graph.Mission().TryGetReinforcementsConfig(graph.RoomSeeds, out config);
		}
		
		/// <summary>
		/// Picks a number of random spawn of reinforcements, according to current room.
		/// </summary>
		public static PoolableDictionary<Node, EnemySheet> PoolEnemyReinforcements(this TacticMapGraph graph, int spawnsCount, out Dictionary<Node, EnemySheet> spawns)
		{
			// Assigns reinforcement sheets to random free spawn nodes. The config fills the sheet
			// list for spawnsCount, close reinforcements near players take the first sheets, and
			// the remaining sheets go to random leftover nodes. With fewer nodes than sheets, the
			// extra sheets are not assigned.
			var dictionary = PoolableDictionary<Node, EnemySheet>.Pool(out spawns);
			if (TryGetReinforcementsConfig(graph, out EnemyReinforcementsConfig config))
			{
				using (PoolableList<EnemySheet>.Pool(out var sheets))
				{
					using (graph.PoolAvailableReinforcementNodes(out var available))
					{
						config.FillSpawns(spawnsCount, sheets);
						int remainingSheets = sheets.Count();
						
						if (config.HasCloseReinfrocements) // Extra routine to get close reinforcements
						{
							using (graph.PoolPlayersAlive(out var players))
								using (players.PoolNodes(out var playerNodes))
								{
								// Candidates are available nodes whose Distance to at least one
								// alive player's node passes InRange(min, max).
								List<Node> choice = new List<Node>();
								var minDist = config.GetCloseReinforcementsMinDistance();
								var maxDist = config.GetCloseReinforcementsMaxDistance();
								var closeCount = config.GetCloseReinforcementsAmount();
								foreach (var node in available)
								{
									foreach (var player in playerNodes)
									{
										if (player.Distance(node).InRange(minDist, maxDist))
										{
											choice.AddNotNullNoDuplicate(node);
										}
									}
								}

								// Takes as many as the smallest of remaining sheets, candidates
								// and the configured close amount. PopRandom removes each pick
								// from choice, and the node is taken out of available so the
								// second pass cannot reuse it.
								for (int i = 0, iMax = Mathf.Min(remainingSheets, choice.Count, closeCount); i < iMax; i++)
								{
									var node = choice.PopRandom();
									var sheet = sheets[i];
									spawns[node] = sheet;
									available.Remove(node);
								}

								// Subtracting the dictionary size works because only close spawns
								// are in it at this point.
								remainingSheets -= spawns.Count();
							}
						}

						// Example: 5 sheets with 2 close spawns leave 3, so this loop uses sheets
						// 2, 3 and 4, as far as available nodes allow.
						for (int i = 0, iMax = Mathf.Min(remainingSheets, available.Count); i < iMax; i ++)
						{
							var node = available.PopRandom();
							// The index continues after the sheets already used by close spawns.
							var sheet = sheets[sheets.Count - remainingSheets + i];
							spawns[node] = sheet;
						}
					}
				}
			}
			return dictionary;
		}

		/// <returns>The number of enemies that should be spawned for the reinforcements to occur in given turn count</returns>
		public static int GetEnemyReinforcementsSpawnCount(this TacticMapGraph graph)
		{
			// No config means no reinforcements; otherwise the config turns the number of alive
			// enemies into a spawn count.
			if (graph.TryGetReinforcementsConfig(out EnemyReinforcementsConfig config))
			{
				int alive = graph.EnemiesAlive();
				return config.GetSpawnCount(alive);
			}
			return 0;
		}

		#endregion
		
		#region Camera Helpers
		/// <summary>
		/// Focuses the camera on multiple nodes.
		/// </summary>
		/// <param name="targets">the nodes to focus</param>
		/// <param name="immediate">if the camera should move immediately</param>
		public static IEnumerator FocusMultipleTargets(this TacticMapFlowManager flow, List<Node> targets, bool immediate = true)
		{
			if(flow.IsNotNull())
				return flow.Camera.FocusMultipleTargets(targets, immediate);
			return null;
		}

		/// <summary>
		/// Focuses the camera on the focus node of the first revealed room.
		/// </summary>
		public static IEnumerator FocusMissionCenter(this TacticMapFlowManager flow, Vector3 offset = default)
		{
			// Returns null when the flow, map, camera or focus node is missing.
			if (flow.IsNull() || flow.TacticMap == null || flow.Camera.IsNull())
				return null;
			var first = flow.TacticMap.GetFocusNode();
			if (first == null)
				return null;
			return flow.Camera.FocusNode(first, offset);
		}

		public static IEnumerator FocusBoss(this TacticMapFlowManager flow, Vector3 offset = default)
		{
			if (flow.IsNull() || flow.TacticMap == null || flow.TacticMap.Boss.IsNull() || flow.Camera.IsNull())
				return null;
			return flow.Camera.FocusBossRoutine(flow.TacticMap.Boss, offset);
		}

		/// <summary>
		/// Brings the camera onto given room.
		/// </summary>
		public static IEnumerator FocusRoom(this TacticMapFlowManager flow, TacticMapRoom room)
		{
			if (flow.IsNull() || room.IsNull() || flow.Camera.IsNull())
				return null;
			return flow.Camera.FocusRoomRoutine(room);
		}

		/// <summary>
		/// Immediately moves the camera onto the focus node of the first revealed room.
		/// </summary>
		public static void FocusFirstRoomImmediate(this TacticMapFlowManager flow)
		{
			// Moves the camera without a routine to the first revealed room's focus node.
			if (flow.IsNull() || flow.Camera.IsNull() || flow.TacticMap == null)
				return;
			var firstRoom = flow.TacticMap.RevealedRoomsContext.RevealedRooms.SafeGet(0);
			var node      = flow.TacticMap.GetFocusNode(firstRoom);

			flow.Camera.FocusImmediate(node.ElevatedPosition);
		}

		public static IEnumerator FocusNode(this TacticMapFlowManager flow, Node node)
		{
			return flow.FocusNode(node, default);
		}

		/// <summary>
		/// Returns a null routine when the flow, node or camera is missing.
		/// </summary>
		public static IEnumerator FocusNode(this TacticMapFlowManager flow, Node node, Vector3 offset)
		{
			if (flow.IsNull() || node == null || flow.Camera.IsNull())
				return null;
			return flow.Camera.FocusNode(node, offset);
		}

		public static IEnumerator FocusUnit(this TacticMapFlowManager flow, CharacterInstance unit)
		{
			if (unit.IsNull())
				return null;
			return flow.FocusNode(unit.CurrentNode);
		}

		/// <summary>
		/// Focuses the camera on the pivots of given attacks.
		/// </summary>
		public static IEnumerator FocusTargets(this TacticMapFlowManager flow, List<AttackContext> attacks, bool immediate)
		{
			// As an iterator, this releases the pooled pivot list only when the enumerator moves
			// past the yield or is disposed, so the nodes handed to the camera stay valid until
			// then.
			using (attacks.PoolPivots(out var nodes))
			{
				yield return flow.FocusMultipleTargets(nodes, immediate);
			}
		}

		/// <summary>
		/// World-space barycentre of all nodes of the visible revealed rooms.
		/// </summary>
		public static Vector3 VisibleRoomsBarycentre(this TacticMapGraph graph)
		{
			using (PoolableList<Node>.Pool(out var nodes))
			{
				foreach (TacticMapRoom room in graph.RevealedRoomsContext.RevealedRooms)
				{
					if (room.Visible)
					{
						room.FillNodes(nodes);
					}
				}
				
				return nodes.Barycentre();
			}
		}

		/// <summary>
		/// Returns a dummy disposable when the flow or camera is missing, so callers can wrap this
		/// in using either way.
		/// </summary>
		public static IDisposable ResetZoomScope(this TacticMapFlowManager flow)
		{
			if (flow.IsNull() || flow.Camera.IsNull())
				return default(SDisposableDummy);
			
			return flow.Camera.ResetZoom();
		}

		#endregion
		#region Entities

		/// <summary>
		/// Returns the room of the entity's current node, or null when that node is outside the
		/// revealed rooms.
		/// </summary>
		public static TacticMapRoom GetEntityRoom(this TacticMapGraph graph, IEntity entity)
		{
			return graph.GetNodeRoom(entity.CurrentNode);
		}
	
		/// <summary>
		/// A null room from GetEntityRoom reaches PoolNodes, which then returns an empty list.
		/// </summary>
		public static PoolableList<Node> PoolRoomNodes(this TacticMapGraph graph, IEntity entity, out List<Node> roomNodes)
		{
			return graph.GetEntityRoom(entity).PoolNodes(out roomNodes);
		}
	
		public static PoolableList<Node> PoolRoomNodes(this TacticMapGraph graph, Node node, out List<Node> roomNodes)
		{
			return graph.GetNodeRoom(node).PoolNodes(out roomNodes);
		}

		/// <summary>
		/// A room failing IsNotNull leaves the list empty, but a pooled handle is still returned
		/// and must be disposed.
		/// </summary>
		public static PoolableList<Node> PoolNodes(this TacticMapRoom room, out List<Node> nodes)
		{
			var pool = PoolableList<Node>.Pool(out nodes);
			if (room.IsNotNull())
				room.FillNodes(nodes);
			return pool;
		}

		/// <summary>
		/// Rooms are not null-checked here; nodes of all rooms are appended in order.
		/// </summary>
		public static PoolableList<Node> PoolNodes(this List<TacticMapRoom> rooms, out List<Node> nodes)
		{
			var pool = PoolableList<Node>.Pool(out nodes);
			foreach (var room in rooms)
			{
				room.FillNodes(nodes);
			}

			return pool;
		}

		/// <summary>
		/// Room nodes are released once the units are found; the unit list is returned.
		/// </summary>
		public static PoolableList<CharacterInstance> PoolUnitsInRoom(this TacticMapGraph graph, TacticMapRoom room, out List<CharacterInstance> units)
		{
			var pool = PoolableList<CharacterInstance>.Pool(out units);
			using (room.PoolNodes(out var nodes ))
				graph.FillUnitsOnNodes(nodes, units);
			return pool;
		}
		
		public static int CountUnitsInRoom(this TacticMapGraph graph, TacticMapRoom room)
		{
			using (graph.PoolUnitsInRoom(room, out List<CharacterInstance> units))
			{
				return units.Count;
			}
		}

		public static PoolableList<CharacterInstance> PoolUnitsInRooms(this TacticMapGraph graph,
		                                                               List<TacticMapRoom>
			                                                               rooms, out List<
			                                                               CharacterInstance> units)
		{
			var pool = PoolableList<CharacterInstance>.Pool(out units);
			using (rooms.PoolNodes(out var nodes ))
				graph.FillUnitsOnNodes(nodes, units);
			return pool;
		}
		#endregion

		#region Rooms
		
		/// <summary>
		/// Checks every room entry of the context, not only revealed rooms, and ignores removed
		/// entries.
		/// </summary>
		public static bool HasRoomInDirection(this TacticMapGraph graph, EDirection direction)
		{
			foreach (MissionPathEntry entry in graph.RevealedRoomsContext.Rooms)
			{
				if (!entry.removed && entry.direction == direction)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first revealed room whose Id is in the pool.
		/// </summary>
		public static bool TryFindRoomFromPool(this TacticMapGraph graph, MissionRoomPool pool, out TacticMapRoom room)
		{
			foreach (var r in graph.RevealedRoomsContext.RevealedRooms)
			{
				if (pool.Contains(r.Id))
				{
					room = r;
					return true;
				}
			}

			room = null;
			return false;
		}
		
		/// <summary>
		/// Pools the revealed rooms belonging to the mission's room pool
		/// </summary>
		public static PoolableList<TacticMapRoom> PoolRoomsFromPool(this TacticMapGraph graph, MissionRoomPool pool, out List<TacticMapRoom> rooms)
		{
			var listPool = PoolableList<TacticMapRoom>.Pool(out rooms);
			graph.FillRoomsFromPool(pool, rooms);
			return listPool;
		}
		
		/// <inheritdoc cref="PoolRoomsFromPool"/>
		public static void FillRoomsFromPool(this TacticMapGraph graph, MissionRoomPool pool, List<TacticMapRoom> rooms)
		{
			foreach (var r in graph.RevealedRoomsContext.RevealedRooms)
			{
				if (pool.Contains(r.Id))
				{
					rooms.Add(r);
				}
			}
		}
		
		/// <summary>
		/// Returns a room instance of given id
		/// </summary>
		public static bool TryGetRoom(this TacticMapGraph graph, string id, out TacticMapRoom room)
		{
			// Searches revealed rooms only, by Id.
			foreach (var r in graph.RevealedRoomsContext.RevealedRooms)
			{
				if (r.Id == id)
				{
					room = r;
					return true;
				}
			}

			room = null;
			return false;
		}

		/// <summary>
		/// Returns the difficulty of the first revealed room
		/// </summary>
		public static bool TryGetFirstRoomDifficulty(this TacticMapGraph graph, out RoomProfileDifficulty difficulty)
		{
			// Reads the picked profile difficulty of the first revealed room; returns false when
			// any link in that chain is missing.
			difficulty = null;
			if (graph != null && graph.RevealedRoomsContext != null && !graph.RevealedRoomsContext.RevealedRooms.IsNullOrEmpty())
			{
				var room = graph.RevealedRoomsContext.RevealedRooms.SafeGet(0);
				if (room.IsNotNull()
				    && room.RoomInstance.IsNotNull()
				    && room.RoomInstance.PickedRoomProfileConfig.IsNotNull())
					difficulty = room.RoomInstance.PickedRoomProfileConfig.Difficulty;
			}
			return difficulty.IsNotNull();
		}

		/// <returns>If the associated <see cref="TacticMapGraph"/> has a next room</returns>
		public static bool HasNextRoom(this TacticMapFlowManager flow)
		{
			// A missing flow or tilemap graph means no next room.
			return flow.IsNotNull() && flow.TilemapGraph.IsNotNull() && flow.TilemapGraph.HasNextRoom;
		}

		/// <inheritdoc cref="HasNextRoom(TacticMapFlowManager)"/>
		public static bool HasNextRoom(this TacticMapGraph graph)
		{
			return graph.TilemapGraph.IsNotNull() && graph.TilemapGraph.HasNextRoom;
		}

		#endregion

		/// <returns> The node at the corresponding coordinates</returns>
		public static Node GetNode(this TacticMapGraph graph, CharacterInstanceData data)
		{
			// Finds the saved node inside the room at the saved room index, by current coordinates
			// first and base coordinates second; otherwise, or on no match, falls back to the
			// graph-wide lookup.
			Vector3Int coordinates = data.node;
			if (graph.RevealedRoomsContext.Rooms.TryGet(data.roomIndex, out MissionPathEntry entry)
			    && graph.RevealedRoomsContext.TryGetRoom(entry, out TacticMapRoom room))
			{
				using (room.PoolNodes(out var roomNodes))
				{
					foreach (Node n in roomNodes)
					{
						if (n.Coordinates == coordinates)
							return n;
					}
					foreach (Node n in roomNodes)
					{
						if (n.BaseCoordinates == coordinates)
							return n;
					}
					return graph.GetNodeByCoordinates(coordinates);
				}
			}
			return graph.GetNodeByCoordinates(coordinates);
		}
		#region Locks

		/// <summary>
		/// Holds the scopes collected by LockCallUpdates; shared by all graphs and released
		/// together by SLockScope.Dispose.
		/// </summary>
		private static List<LockUpdateScope> LockScopes
		=> _lockScopes ?? (_lockScopes = new List<LockUpdateScope>(50));
		private static List<LockUpdateScope> _lockScopes;

		/// <summary>
		/// Locks updates on every agent, vehicle, prop module and the boss, storing each scope in
		/// the shared list. The returned value releases them all when disposed, so it should be
		/// disposed once, after the batch of changes.
		/// </summary>
		public static IDisposable LockCallUpdates(this TacticMapGraph graph)
		{
			foreach (CharacterInstance agent in graph.Agents)
			{
				var s = LockUpdateScope.LockUpdate(agent, true);
				LockScopes.Add(s);
			}
			foreach (VehicleInstance vehicle in graph.Vehicles)
			{
				var s = LockUpdateScope.LockUpdate(vehicle, true);
				LockScopes.Add(s);
			}
			using (graph.PoolPropModules(out List<PropModule> pms))
			{
				foreach (PropModule pm in pms)
				{
					var s = LockUpdateScope.LockUpdate(pm, true);
					LockScopes.Add(s);
				}
			}
			if (graph.Boss.IsNotNull())
			{
				var s = LockUpdateScope.LockUpdate(graph.Boss, true);
				LockScopes.Add(s);
			}
			
			// The returned struct carries no state; everything to release sits in LockScopes.
			return default(SLockScope);
		}

		private struct SLockScope : IDisposable
		{
			public void Dispose()
			{
				// Every stored scope is disposed and the list emptied, including scopes added by
				// any other LockCallUpdates call not yet disposed.
				foreach (LockUpdateScope lockUpdateScope in LockScopes)
				{
					lockUpdateScope.Dispose();
				}
				LockScopes.Clear();
			}
		}
		#endregion
		
	}

}
