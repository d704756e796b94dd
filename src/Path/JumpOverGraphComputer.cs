using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.Path
{
	[CreateAssetMenu(fileName = nameof(JumpOverGraphComputer), menuName = "ValleLia/TacticMap/Path/JumpOverGraphComputer")]
	public class JumpOverGraphComputer : GraphComputer
	{
		/// <summary>
		/// Records one temporary link so it can be removed later; each direction needs its own
		/// record.
		/// </summary>
		private struct STempConnexion
		{
			public Node origin;
			public Node to;
			public int distance;
			public override string ToString() =>
				$"{origin} -> {to} distance: {distance}";
		}

		[SerializeField] private Characteristic _verticalClimb;
		[SerializeField] private Characteristic _horizontalJumpOver;
		[SerializeField] private Ability _parkour;
		
		/// <summary>
		/// Static fields are shared by every instance of this asset and every graph.
		/// </summary>
		private static TacticMapGraph LatestGraph { get; set; }
		private static HashSet<Vector2Int> HolesCache { get; set; }

		// Same cache to avoid adding throw away list of temp connexions everytime
		private static List<STempConnexion> TempConnexionsCache { get; set; } = new List<STempConnexion>(10000);
		private static List<STempConnexion> TargetDependentCache { get; set; } = new List<STempConnexion>(10000);

		/// <summary>
		/// Empties the holes cache as well, so the next log check reports outside holes again even
		/// for the same graph.
		/// </summary>
		public static void ClearHoles(TacticMapGraph graph)
		{
			if (HolesCache is not null)
			{
				HolesCache.Clear();
			}

			graph.ClearVirtualHoles();
		}

		protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
		{
			var maxClimb = selectedAgent.GetCharacteristicValue(_verticalClimb);
			var maxJumpOver = selectedAgent.GetCharacteristicValue(_horizontalJumpOver);
			if (!ComputedCache)
			{
				//Compute holes in the map and "fill" the hole with node, then block them
				ComputeHoles(graph);
				TempConnexionsCache.Clear();
				ComputeEdges(graph, maxClimb, maxJumpOver);
			}

			//Clear target-dependant connections
			foreach (STempConnexion connexion in TargetDependentCache)
			{
				connexion.origin.RemoveTempConnexion(connexion.to);
			}
			TargetDependentCache.Clear();
			
			//Compute new corpses...
			ComputeCorpses(graph, target, maxClimb);
			
			//... and parkour actions
			if (selectedAgent.HasAbility(_parkour))
			{
				ComputeParkour(graph, target, maxClimb, maxJumpOver);
			}
		}
		
		// Corpses requires to check an other node than the target.
		// When the target is changed by player, we end in a case where corpses should be connected but they are not, because they where never recompute
		// Here we detect that case, and recompute the closest node of each corpses in the graph
		protected override void RecomputeTargetChanged(TacticMapGraph graph, CharacterInstance selectedAgent, Node target) 
		{
			var maxClimb = selectedAgent.GetCharacteristicValue(_verticalClimb);
			foreach (var agent in graph.Agents)
			{
				if (!agent.Alive && !(agent.CurrentNode is null))
				{
					Node node = agent.CurrentNode;
					if (node == target)
					{
						//If it's the target, we reset its offset
						if (node.VerticalOffset != 0)
						{
							// The target corpse goes back to flat ground so the unit can stand on
							// it.
							node.SetVerticalOffset(0);
						}
					}
					else
					{
						//If it's not the target, we try to create new corpse holes
						node.SetVerticalOffset(node.VerticalOffset - 1);
						TryCreateJumpOverCorpse(graph, node, maxClimb);
					}
				}
			}
		}
		
		protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
		{
			ComputeHoles(graph);
			var maxClimb = selectedAgent.GetCharacteristicValue(_verticalClimb);
			var maxJumpOver = selectedAgent.GetCharacteristicValue(_horizontalJumpOver);
			ComputeEdges(graph, maxClimb, maxJumpOver);
		}

		protected override void ClearCache() 
		{
			TempConnexionsCache.Clear();
		}
		
		/// <summary>
		/// For each edge that climbs upward, looks along that line for a tile the unit can reach by
		/// jumping down or across.
		/// </summary>
		private static void ComputeEdges(TacticMapGraph graph, int maxClimb, int maxJumpOver)
		{
			foreach (Edge edge in graph.Edges)
			{
				Node from = edge.GetFrom(true);
				Node to = edge.GetTo(true);
				if (from is not null && to is not null && from.ElevationDeltaTo(to) < 0)
				{
					ConnectAlignedNeighboor(from, from, to, -maxClimb, 0, maxJumpOver);
				}
			}
		}
		
		/// <summary>
		/// Walks depth-first along the line from origin. Targets must sit between minDeltaElevation
		/// and maxDeltaElevation relative to origin, and each hit raises the lower bound so later
		/// targets can't be lower.
		/// </summary>
		private static void ConnectAlignedNeighboor(Node origin, Node from, Node to, int minDeltaElevation, int maxDeltaElevation, int maxDistance)
		{
			// On the first call from and origin are the same, so the alignment test only needs two
			// nodes.
			var inverted = origin != from;
			var areAligned = inverted
				? TilemapGraphComputer.AreAligned(origin, from, to)
				: origin.IsAligned(to);
			if (!areAligned)
			{
				return;
			}

			var deltaElevation = origin.ElevationDeltaTo(to);
			var distance = origin.Distance(to);

			if (deltaElevation > maxDeltaElevation)
			{
				// Going upwards too long, this path isn't needed anymore
				return;
			}

			if (deltaElevation >= minDeltaElevation)
			{
				if (!to.Blocked)
				{
					origin.TempConnect(to, distance);
					STempConnexion tempConnexion = new STempConnexion
					{
						origin = origin,
						to = to,
						distance = distance,
					};
					TempConnexionsCache.Add(tempConnexion);
				}

				// Raising the bound means the walk only links further tiles that are at least as
				// high as the last one linked.
				minDeltaElevation = deltaElevation;
				if (minDeltaElevation == maxDeltaElevation)
				{
					// elevation is maximal. No need to search further anymore
					return;
				}
			}

			// The walk can go one step past maxDistance, because the check only happens after that
			// node has been linked.
			if (distance > maxDistance)
			{
				// Not going upward and distance maxed out
				return;
			}

			foreach (Edge edge in to.Edges)
			{
				Node neighbour = edge.GetTo(true);
				// Skipping the node it came from stops the walk from turning straight back.
				if (neighbour != from)
				{
					ConnectAlignedNeighboor(origin, to, neighbour, minDeltaElevation, maxDeltaElevation, maxDistance);
				}
			}
		}

		private static void ComputeCorpses(TacticMapGraph graph, Node target, int maxClimb)
		{
			foreach (var agent in graph.Agents)
			{
				// The target corpse is skipped because RecomputeTargetChanged puts its offset back
				// to zero.
				if (!agent.Alive && !(agent.CurrentNode is null) && agent.CurrentNode != target)
				{
					// Decrease height of the node 
					agent.CurrentNode.SetVerticalOffset(agent.CurrentNode.VerticalOffset - 1);
					
					TryCreateJumpOverCorpse(graph, agent.CurrentNode, maxClimb);
				}
			}
		}
		
		/// <summary>
		/// Links the two opposite neighbours across a corpse tile with a cost of 2, which equals
		/// the straight walk over it, in both directions. Each pair is linked only if both tiles
		/// are open and their height difference is within maxClimb.
		/// </summary>
		private static void TryCreateJumpOverCorpse(TacticMapGraph graph, Node node, int maxClimb) 
		{
			// Left-right
			{
				var left = node.Neighbour(graph.NavigationGraph, EDirection.LEFT);
				var right = node.Neighbour(graph.NavigationGraph, EDirection.RIGHT);
				// A corpse jump over can be done if both left and right are non-null, valid and non-blocked and there is no height difference between them
				if (left is not null && right is not null && !left.Blocked && !right.Blocked && Mathf.Abs(left.ElevationDeltaTo(right)) <= maxClimb)
				{
					left.TempConnect(right, 2);
					right.TempConnect(left, 2);
					
					var tempLeftToRight = new STempConnexion
					{
						origin = left,
						to = right,
						distance = 2
					};
					TargetDependentCache.Add(tempLeftToRight);
					var tempRightToLeft = new STempConnexion
					{
						origin = right,
						to = left,
						distance = 2
					};
					TargetDependentCache.Add(tempRightToLeft);
				}
			}
			// Up-down
			{
				var up = node.Neighbour(graph.NavigationGraph, EDirection.UP);
				var down = node.Neighbour(graph.NavigationGraph, EDirection.DOWN);
				// A corpse jump over can be done if both up and down are non-null, valid and non-blocked and there is no height difference between them
				if (up is not null && down is not null && !up.Blocked && !down.Blocked && Mathf.Abs(up.ElevationDeltaTo(down)) <= maxClimb)
				{
					up.TempConnect(down, 2);
					down.TempConnect(up, 2);
					
					var tempUpToDown = new STempConnexion
					{
						origin = up,
						to = down,
						distance = 2
					};
					TargetDependentCache.Add(tempUpToDown);
					var tempDownToUp = new STempConnexion 
					{
						origin = down,
						to = up,
						distance = 2
					};
					TargetDependentCache.Add(tempDownToUp);
				}
			}
		}
		
		/// <summary>
		/// Adds a blocked node, with a Hole obstacle prop, for every empty cell inside the bounding
		/// box of the existing nodes, so that jumps can pass over gaps.
		/// </summary>
		private static void ComputeHoles(TacticMapGraph graph)
		{
			using var poolHoles = PoolableList<Vector2Int>.Pool(out var holes);
			using var poolExai = PoolableList<Node>.Pool(out var exclusiveNodes);
			using var poolAC = PoolableHashSet<Node>.Pool(out var allCoordinates);
			using var poolConnectAgainst = PoolableList<Node>.Pool(out var connectAgainst);
			
			FillHoles(graph, holes);
			
			foreach (Vector2Int holeCoordinates in holes)
			{
				var coordinates = holeCoordinates.Convert3D();
				var groundPosition = graph.Grid.IsNull() 
					? Vector3.zero
					: graph.GetNodeGroundPositionForCoordinates(coordinates);
				// The hole node is placed one level below its cell's coordinates.
				var node = new Node(groundPosition, coordinates - new Vector3Int(0, 0, 1));
				graph.AddNode(node);
				exclusiveNodes.Add(node);
				
				// Setup hole prop
				var obstacleModule = new Obstacle(true, false, false);
				var holeProp = new Prop(node, null, null, true);
				holeProp.AddModule(obstacleModule);
				holeProp.AddModule(new Hole());
				graph.AddProp(holeProp);
			}

			allCoordinates.AddRangeNotNull(graph.NodesHash);
			allCoordinates.AddRangeNotNull(exclusiveNodes);
			connectAgainst.AddRange(allCoordinates);

			// For each hole node, connect them to their neighbours
			foreach (var node in exclusiveNodes)
			{
				// Every hole is linked against all nodes, holes included, before being blocked, so
				// its edges exist but it can't be walked on.
				TilemapGraphComputer.ConnectEdges(node, connectAgainst, graph.Edges);
				node.BlockNode(true);
			}
		}
		
		/// <summary>
		/// The bounds come from Coordinates, but presence comes from BaseCoordinates. A base cell
		/// outside those bounds ends up in noGround rather than on the grid.
		/// </summary>
		private static void FillHoles(TacticMapGraph graph, List<Vector2Int> holes)
		{
			using var poolHolesAround = PoolableHashSet<Vector2Int>.Pool(out var holesAround);
			using var poolNoGround = PoolableHashSet<Vector2Int>.Pool(out var noGround);
			
			// With no nodes the bounds stay at their extremes, and the size subtraction overflows.
			var minCoordinate = int.MaxValue;
			var maxCoordinate = int.MinValue;
			var minY = int.MaxValue;
			var maxY = int.MinValue;
			foreach (var node in graph.NodesHash)
			{
				var coordinatePoint = node.BaseCoordinates.Convert2D();
				
				// Add all nodes to the list
				holesAround.Add(coordinatePoint);
				
				// Find borders
				minCoordinate = Mathf.Min(minCoordinate, node.Coordinates.x);
				maxCoordinate = Mathf.Max(maxCoordinate, node.Coordinates.x);
				minY = Mathf.Min(minY, node.Coordinates.y);
				maxY = Mathf.Max(maxY, node.Coordinates.y);
			}

			// Create a grid-like 2D array of booleans corresponding to the present of existing nodes
			Vector2Int offset = new Vector2Int(minCoordinate, minY);
			Vector2Int size = new Vector2Int(maxCoordinate - minCoordinate + 1, maxY - minY + 1);
			var grid = new bool[size.x, size.y];

			foreach (var coordinate in holesAround)
			{
				Vector2Int local = coordinate - offset;
				if (local.x.InRange(0, size.x - 1, false) &&
				    local.y.InRange(0, size.y - 1, false))
				{
					grid[local.x, local.y] = true;
				}
				else
				{
					noGround.Add(coordinate);
				}
			}
			
			// Grid already has border, internal wall can't be outside the grid.
			for (int i = 0, length = grid.GetLength(0); i < length; i++)
			{
				for (int j = 0, length1 = grid.GetLength(1); j < length1; j++)
				{
					if (!grid[i, j])
					{
						holes.Add(offset + new Vector2Int(i, j));
					}
				}
			}
			
			TryLogHoles(graph, noGround);
		}

		private static void TryLogHoles(TacticMapGraph graph, HashSet<Vector2Int> noGround)
		{
			HolesCache ??= new HashSet<Vector2Int>();
			// Logs only when the graph or the set of outside cells has changed, so the same
			// warning isn't repeated every compute.
			if (graph == LatestGraph && HolesCache.Identical(noGround))
			{
				return;
			}

			LatestGraph = graph;
			HolesCache.Synchronize(noGround);
			if (noGround.Count > 0)
			{
				string message = noGround.ConcatToString("\n- ");
				Debug.LogWarning($"Found {noGround.Count} holes outstide the graph:\\n-{message}");
			}
		}
		
		private static void ComputeParkour(TacticMapGraph graph, Node target, int maxClimb, int maxHorizontal)
		{
			using var poolObstacleProps = graph.PoolPropModules(out List<Obstacle> obstacleProps);
			
			HashSet<Node> nodes = graph.NodesHash;

			foreach (var obstacle in obstacleProps)
			{
				// Ignore shoot-over and through elements like holes.
				if (obstacle.IsSemiObstacle && !obstacle.ContainsNode(target) && !obstacle.TryGetModule<Hole>(out _))
				{
					if (TryCreateJumpOverSemiObstacle(nodes, obstacle, maxClimb, maxHorizontal))
					{
						// Allow AI jumping units to simulate the obstacle height by decreasing the node vertical offset.
						foreach (var node in obstacle.Nodes)
						{
							// Every node of the obstacle gets the origin's offset minus one, not
							// its own offset minus one.
							node.SetVerticalOffset(obstacle.Origin.VerticalOffset - 1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true when at least one jump line across the prop was linked. All lines found are
		/// linked both ways and recorded as target-dependent.
		/// </summary>
		private static bool TryCreateJumpOverSemiObstacle(HashSet<Node> graph, Obstacle prop, int maxClimb, int maxHorizontal)
		{
			using var poolLines = PoolableList<PoolableList<Node>>.Pool(out var lines);
			foreach (var startingNode in prop.Nodes)
			{
				// Check Horizontal
				TryAddLine(graph, EDirection.LEFT, prop, startingNode, lines, maxClimb, maxHorizontal);
				// Check Vertical
				TryAddLine(graph, EDirection.UP, prop, startingNode, lines, maxClimb, maxHorizontal);
			}

			// Sources are all on the same prop, no need to create multiple directional providers. 
			// Another provider will be created for opposite directions, but having edges in both directions are required
			foreach (var pool in lines)
			{
				Node left = pool.List.SafeGet(0);
				// Each line holds exactly two nodes, the landing tile on either side.
				Node right = pool.List.Last();
				int distance = left.Distance(right);
				left.TempConnect(right, distance);
				right.TempConnect(left, distance);
				
				var tempRightToLeft = new STempConnexion
				{
					origin = left,
					to = right,
					distance = distance
				};
				TargetDependentCache.Add(tempRightToLeft);
				
				var tempLefToRight = new STempConnexion
				{
					origin = right,
					to = left,
					distance = distance
				};
				TargetDependentCache.Add(tempLefToRight);
			}

			bool found = !lines.IsNullOrEmpty();
			// Frees the pooled inner lists; the outer pool only returns the container.
			lines.FreeAndClear();
			return found;
		}
		
		private static void TryAddLine(HashSet<Node> graph, EDirection axis, Obstacle obstacle, Node node, List<PoolableList<Node>> lines,  int maxClimb, int maxHorizontal)
		{
			var left = GetNeighbour(graph, axis, obstacle, node);
			var right = GetNeighbour(graph, axis.Reverse(), obstacle, node);
			
			if (left is null || right is null || left.Blocked || right.Blocked) return;
			
			int distance = left.Distance(right);
			int leftElev = left.Elevation();
			int rightElev = right.Elevation();
			
			// A distance of 3 fits when maxHorizontal is 2, which matches the +1 in
			// JumpOnLeafCarpetComputer.
			if (distance > maxHorizontal + 1) return;
			
			// Both sides must be within maxClimb of each other and of the obstacle's own height.
			if (Mathf.Abs(leftElev - rightElev) > maxClimb || Mathf.Abs(leftElev - obstacle.TrueElevation) > maxClimb || Mathf.Abs(rightElev - obstacle.TrueElevation) > maxClimb) return;
			
			//Prevent "connecting by param" from doubling the edges
			foreach (PoolableList<Node> line in lines)
			{
				Node first = line.List.SafeGet(0);
				Node second = line.List.Last();
				if ((first == left && second == right) ||
				    (first == right && second == left))
				{
					return;
				}
			}

			var lineList = PoolableList<Node>.Pool();
			lineList.List.Add(left);
			lineList.List.Add(right);
			lines.Add(lineList);
		}

		/// <summary>
		/// Returns the first node along the axis that is not on the obstacle, or null when the map
		/// ends first.
		/// </summary>
		private static Node GetNeighbour(HashSet<Node> graph, EDirection axis, Obstacle obstacle, Node node)
		{
			Node neighbour = null;
			int distance = 0;
			while (neighbour == null)
			{
				distance++;
				neighbour = node.DistantNeighbour(graph, axis, distance);

				if (neighbour == null)
				{
					break;
				}
                    
				if (obstacle.ContainsNode(neighbour))
				{
					//We're still on an Obstacle, keep going
					neighbour = null;
				}
			}

			return neighbour;
		}
	}
}
