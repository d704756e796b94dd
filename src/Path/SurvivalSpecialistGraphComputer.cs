/*
 * Lets a unit spend adrenaline to climb blocked edges whose elevation gap is higher than its
 * vertical climb, either through the survival-specialist ability or through creeper props. Compute
 * first checks whether the factory's ordinary path is already walkable. If it is not, Compute
 * gathers the blocked edges the unit could afford, sorts them by how much they shorten the route,
 * and passes them to TryFindValidPath. That search opens edges greedily as temporary connexions,
 * re-runs the path factory after each one, and keeps pooled copies of the cheapest set found over
 * several shuffled passes; it then reopens that set on the graph. The GetAdrenalineCost overloads
 * and HasClimbBonus price or flag the climbs along a finished path.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Values;
using Rentetor.Tools;
using UnityEngine;
using Collider = System.Collections.Generic.List<System.ValueTuple<Rentetor.ValleLia.Pathfinding.Edge, Rentetor.ValleLia.Pathfinding.Edge>>;

namespace Rentetor.ValleLia.TacticMap.Path
{
    /// <summary>
    /// Graph computer asset that temporarily connects too-high blocked edges so the selected unit's
    /// path can cross them at an adrenaline price.
    /// </summary>
    [CreateAssetMenu(fileName = "SurvivalSpecialistGraphComputer", menuName = "ValleLia/TacticMap/Path/SurvivalSpecialistGraphComputer")]
    internal class SurvivalSpecialistGraphComputer : GraphComputer
    {
        /// <summary>
        /// Its TacticMap supplies the state hash that seeds the shuffles in TryFindValidPath.
        /// </summary>
        [UnityEngine.SerializeField]
        private TacticMapFlowManager _flow;
        /// <summary>
        /// Characteristic read on the unit as its maximum climbable elevation delta; gaps above it
        /// cost adrenaline.
        /// </summary>
        [UnityEngine.SerializeField]
        private Characteristic _verticalClimb;
        /// <summary>
        /// Ability that lets a unit pay adrenaline to climb any blocked edge, not only creeper
        /// edges.
        /// </summary>
        [UnityEngine.SerializeField]
        private Ability _survivalSpecialist;


        /// <summary>
        /// The number of time we loop until we find a valid solution
        /// </summary>
        [UnityEngine.SerializeField]
        private int _maxIterations = 100;
        /// <summary>
        /// The amount of adrenaline the player must spend per elevation over the max walkable one for the unit
        /// </summary>
        [UnityEngine.SerializeField]
        private IntValueRef _adrenalineCostByElevation = new IntValueRef(1);
        /// <summary>
        /// The amount of adrenaline the player must spend per elevation over the max walkable one for a creeper
        /// </summary>
        [UnityEngine.SerializeField]
        private IntValueRef _adrenalineCostByElevationForCreeper = new IntValueRef(1);
        /// <summary>
        /// Builds the baseline path in Compute and re-runs pathfinding in HasPath after each
        /// unlock.
        /// </summary>
        [UnityEngine.SerializeField]
        private PathFactory _pathFactory;
        /// <summary>
        /// Weight given to each temporary connexion, and the bias subtracted in GainedDistance.
        /// </summary>
        [UnityEngine.SerializeField]
        private float _weight = 1;
        /// <summary>
        /// When false, Compute gathers no creepers, so only units with the ability get unlocks.
        /// </summary>
        [UnityEngine.SerializeField]
        private bool _useCreeper;

        /// <summary>
        /// Returns 0 for a null path or a path without an owner; otherwise prices the path with the
        /// owner's own climb limit.
        /// </summary>
        public int GetAdrenalineCost(PathContext path)
        {
            if (path == null || path.Owner.IsNull()) return 0;
            int maxClimb =path.Owner.GetCharacteristicValue(_verticalClimb);
            return GetAdrenalineCost(path, maxClimb);
        }

        /// <summary>
        /// True only for a unit with the ability, on a step whose delta is above its climb and
        /// where neither endpoint index has a jump over; creeper-only climbs never count as a
        /// bonus.
        /// </summary>
        public bool HasClimbBonus(PathContext path, CharacterInstance unit, Node from, Node to)
        {
            if (unit.IsNull() || !unit.HasAbility(_survivalSpecialist)) return false;
            int fromIndex = path.path.Nodes.IndexOf(from);
            int toIndex = path.path.Nodes.IndexOf(to);
            if (path.HasJumpOver(fromIndex, out _, out _) || path.HasJumpOver(toIndex, out _, out _)) return false;
            
            int maxClimb =unit.GetCharacteristicValue(_verticalClimb);
            return Mathf.Abs(from.ElevationDeltaTo(to)) > maxClimb;
        }


        /// <summary>
        /// Gives up without touching the graph when there is no target, the agent is in a vehicle,
        /// or it has no adrenaline left.
        /// </summary>
        protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            if (target == null ||
                selectedAgent.IsInVehicle() ||
                selectedAgent.Adrenaline <= 0) return;
            using PoolableList<Creeper> graphPropModules = PoolableList<Creeper>.Pool(out List<Creeper> creepers);
            if (_useCreeper) graph.FillPropModules(creepers);

            // Without the ability, unlocks can only come from creepers, so there is nothing to do
            // unless creepers are enabled and present.
            if (selectedAgent.HasAbility(_survivalSpecialist) == false && 
                (_useCreeper == false || creepers.IsNullOrEmpty())) return;
            //Il faut connecter les récurrence qui ne peuvent pas être atteintes avec l'endurance max du perso
            PathContext tempPath = _pathFactory.GetPath(graph, selectedAgent, target);
            // If the ordinary path is already walkable, no unlocking is needed.
            if (CanWalk(selectedAgent, tempPath)) return;
            
            int maxClimb = selectedAgent.GetCharacteristicValue(_verticalClimb);
            int availableAdrenaline = selectedAgent.Adrenaline;
            using PathContext computedPathContext = StaticPooler<PathContext>.Get();
            using PoolableList<(Edge, Edge)> collider = PoolableList<(Edge, Edge)>.Pool(out Collider edges);
            // Units with the ability consider every blocked graph edge; all other units consider
            // only the edges held by creepers.
            if (selectedAgent.HasAbility(_survivalSpecialist))
                FillEdgesThatCanBeModified(graph, selectedAgent, target, maxClimb, edges);
            else 
                FillCreeperEdgesThatCanBeModified(graph, creepers, selectedAgent, target, maxClimb, edges);
            TryFindValidPath(graph, computedPathContext, selectedAgent, edges, creepers, maxClimb, availableAdrenaline, target);
        }
        /// <summary>
        /// Both overrides are empty, so this computer does all of its work in Compute.
        /// </summary>
        protected override void RecomputeTargetChanged(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
        }
        protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
        }

        /// <summary>
        /// Creeper edges are always stored without an opposite, so only their own direction is
        /// unlocked.
        /// </summary>
        void FillCreeperEdgesThatCanBeModified(TacticMapGraph graph, List<Creeper> creepers, CharacterInstance selectedAgent, Node target, int maxClimb, Collider edges)
        {
            foreach (Creeper creeper in creepers)
            {
                if (!creeper.TryGetEdge(graph.NavigationGraph, out Edge modifiedEdge) ||
                    IsInAnyPair(edges, modifiedEdge) ||
                    modifiedEdge.Blocked == false) continue;
                modifiedEdge.GetNodes(true, out Node node0, out Node node1);
                if (node0.Blocked || node1.Blocked ||
                    node0.TryGetConnexion(node1, false, out _)) continue;
                int deltaToJump = modifiedEdge.AbsoluteDelta();
                // Keeps only gaps the unit cannot climb freely but could pay for: with maxClimb 2
                // and 3 adrenaline, deltas 3 to 5 qualify.
                if (deltaToJump <= maxClimb || deltaToJump > maxClimb + selectedAgent.Adrenaline) continue;
                edges.Add((modifiedEdge, null));
            }
            Node node = selectedAgent.CurrentNode;
            edges.Sort((a, b) => Compare(node, target, a.Item1, b.Item1));
        }
        
        /// <summary>
        /// Scans all graph edges, with the same filters as the creeper version, and also pairs each
        /// edge with its reverse when that reverse is blocked too.
        /// </summary>
        void FillEdgesThatCanBeModified(TacticMapGraph graph, CharacterInstance selectedAgent, Node target, int maxClimb, Collider edges)
        {
            //Si une recurrence est à un niveau jouable (entre la hauteur max et la hauteur max + notre stamina restante)
            // on ajoute cette récurrence aux modifications que l'on peut faire
            foreach (Edge modifiedEdge in graph.Edges)
            {
                // Checking both slots of each pair stops a reverse edge, already stored as an
                // opposite, from being added again as its own entry.
                if (IsInAnyPair(edges, modifiedEdge) ||
                    modifiedEdge.Blocked == false) continue;
                modifiedEdge.GetNodes(true, out Node node0, out Node node1);
                // Skips edges touching a blocked node and node pairs that already have a connexion
                // in this direction.
                if (node0.Blocked || node1.Blocked ||
                    node0.TryGetConnexion(node1, false, out _)) continue;
                int deltaToJump = modifiedEdge.AbsoluteDelta();
                if (deltaToJump <= maxClimb || deltaToJump > maxClimb + selectedAgent.Adrenaline) continue;
                Edge opposite = GetReverse(modifiedEdge, graph);
                // When the reverse edge is also blocked, both directions are opened together at
                // the price of one.
                if (opposite != null && opposite.Blocked) edges.Add((modifiedEdge, opposite));
                else edges.Add((modifiedEdge, null));
            }
            Node node = selectedAgent.CurrentNode;
            edges.Sort((a, b) => Compare(node, target, a.Item1, b.Item1));
        }
        /// <summary>
        /// Linear scan for the edge running from this edge's end to its start; returns null if
        /// there is none.
        /// </summary>
        Edge GetReverse(Edge edge, TacticMapGraph graph)
        {
            foreach (Edge e in graph.Edges)
            {
                if (e.GetFrom(true) != edge.GetTo(true)) continue;
                if (e.GetTo(true) != edge.GetFrom(true)) continue;
                return e;
            }

            return null;
        }
        bool IsInAnyPair(Collider allPairs, Edge edge)
        {
            foreach ((Edge item1, Edge item2) in allPairs)
            {
                if (item1 == edge || item2 == edge) return true;
            }

            return false;
        }

        /// <summary>
        /// Sorts edges by descending GainedDistance; on a tie, the smaller Distance sum comes
        /// first.
        /// </summary>
        int Compare(Node unitPosition, Node target, Edge e1, Edge e2)
        {
            int distance1 = GainedDistance(e1, unitPosition, target);
            int distance2 = GainedDistance(e2, unitPosition, target);
            int compare = distance2.CompareTo(distance1);
            if (compare != 0) return compare;
            distance1 = Distance(e1, unitPosition, target);
            distance2 = Distance(e2, unitPosition, target);
            return distance1.CompareTo(distance2);
        }
        /// <summary>
        /// Sums the distances from both endpoints to the unit and to the target, so edges lying
        /// closer to both sort earlier on ties.
        /// </summary>
        int Distance(Edge edge, Node unitPosition, Node target)
        {
            edge.GetNodes(true, out Node node0, out Node node1);
            return node0.Distance(unitPosition) + node0.Distance(target) + node1.Distance(unitPosition) + node1.Distance(target);
        }
        /// <summary>
        /// Subtracts the gap between the endpoints' computed distances, plus _weight, from the
        /// target's computed distance. Example: target 10, endpoints 7 and 3, weight 1: after the
        /// swap the gap is 4, so the result is 10 - 5 = 5.
        /// </summary>
        int GainedDistance(Edge edge, Node unitPosition, Node target)
        {
            edge.GetNodes(true, out Node node0, out Node node1);
            float fromToTarget = target.GetComputedDistance();
            float node0DistToTarget = node0.GetComputedDistance();
            float node1DistToTarget = node1.GetComputedDistance();
            // Orders the two values so the subtracted gap is never negative.
            if (node0DistToTarget > node1DistToTarget)
            {
                float temp = node1DistToTarget;
                float temp2 = node0DistToTarget;
                node0DistToTarget = temp;
                node1DistToTarget = temp2;
            }
            return (int)(fromToTarget - (node1DistToTarget - node0DistToTarget + _weight));
        }
        /// <summary>
        /// Randomised greedy search: each pass opens affordable edges in list order and records the
        /// best unlocked set seen, until _maxIterations is spent.
        /// </summary>
        void TryFindValidPath(TacticMapGraph graph, PathContext path, CharacterInstance agent, Collider edges, List<Creeper> creepers, int maxClimb, int availableAdrenaline, Node target)
        {
            int iteration = 0;
            bool found = false;
            int bestCost = int.MaxValue;
            int bestPathCost = int.MaxValue;
            bool foundWalkablePath = false;
            DijkstraGraph navigationGraph = graph.NavigationGraph;
            // Seeding the random scope with the map-state hash makes the shuffles repeat for the
            // same map state.
            int stateHashCode = TacticMaphGraphHistoryExtensions.GetCurrentStateHashCode(_flow.TacticMap);
            using var _ = new RandomScope(stateHashCode);
            using var poolEdges = edges.Pool(out Collider edgesCopy);
            using PoolableList<(Edge, Edge)> poolComputingPath = PoolableList<(Edge, Edge)>.Pool(out Collider computingPath);
            // Each unlock and each finished pass both count as an iteration, so the limit covers
            // both.
            while (iteration < _maxIterations)
            {
                // Each pass restarts from the full budget and a fresh copy of the current edge
                // order.
                int availableAdrenalineCopy = availableAdrenaline;
                using var poolEdgesCopy = edgesCopy.Pool(out Collider edgesCopyCopy);
                using PoolableList<(Edge, Edge)> poolComputingPathCopy = PoolableList<(Edge, Edge)>.Pool(out Collider computingPathCopy);
                
                while (TryConnectEdgeWithAdrenaline(navigationGraph, agent, edgesCopyCopy, creepers, maxClimb, ref availableAdrenalineCopy, out (Edge, Edge) unlocked))
                {
                    computingPathCopy.Add(unlocked);
                    iteration++;
                    if (!HasPath(graph, path, agent, target, maxClimb)) continue;
                    found = true;
                    bool pathIsWalkable = CanWalk(agent, path);
                    int adrenalineUsed = availableAdrenaline - availableAdrenalineCopy;
                    // The first walkable path always replaces whatever was stored, even if it
                    // costs more adrenaline. Example: an unwalkable set for 2 adrenaline gives way
                    // to a walkable set for 4.
                    if (pathIsWalkable && !foundWalkablePath) //This is the first path that can be walked
                    {
                        foundWalkablePath = pathIsWalkable;
                        bestPathCost = path.Cost;
                        bestCost = adrenalineUsed;
                        CopyPath(computingPathCopy, computingPath);
                    }
                    else if(adrenalineUsed <= bestCost && (pathIsWalkable || !foundWalkablePath))
                    {
                        int pathCost = path.Cost;
                        // On equal adrenaline, the set whose path has the lower cost wins.
                        if (adrenalineUsed == bestCost && pathCost > bestPathCost) continue;
                        foundWalkablePath = pathIsWalkable;
                        bestPathCost = pathCost;
                        bestCost = adrenalineUsed;
                        CopyPath(computingPathCopy, computingPath);
                    }
                }
                // Removes this pass's temporary connexions so the next pass and the final unlock
                // start from the original graph.
                ClearTempConnexions(computingPathCopy);
                iteration++;
                // The first pass uses the sorted order; later passes try random orders.
                Shuffle(edgesCopy);
            }

            if (!found) return;
            // Reconnects the best set recorded in computingPath, then returns its pooled copies.
            UnlockEdges(computingPath);
            FreeAndClear(computingPath);
        }

        bool CanWalk(CharacterInstance agent, PathContext path)
        {
            return agent.CanWalk(path);
        }
        /// <summary>
        /// Frees the edges the destination currently holds before storing pooled copies of the
        /// source, keeping null opposites. The copies keep the best set's endpoints after the
        /// temporary connexions are removed.
        /// </summary>
        void CopyPath(Collider source, Collider destination)
        {
            FreeAndClear(destination);
            foreach ((Edge edge, Edge opposite) in source)
            {
                Edge pooledEdge = Pool(edge);
                Edge pooledOpposite = Pool(opposite);
                destination.Add((pooledEdge, pooledOpposite));
            }
        }
        void FreeAndClear(Collider list)
        {
            foreach ((Edge a, Edge b) in list)
            {
                StaticPooler.Free(a);
                if (b == null) continue;
                StaticPooler.Free(b);
            }
            list.Clear();
        }
        Edge Pool(Edge a)
        {
            if(a == null) return null;
            Edge temp = StaticPooler<Edge>.Get();
            temp.CopyFrom(a);
            return temp;
        }
        /// <summary>
        /// Opens the first edge in list order whose price fits the remaining budget, deducts that
        /// price, and removes the edge from the list. Returns false once nothing left is
        /// affordable.
        /// </summary>
        bool TryConnectEdgeWithAdrenaline(DijkstraGraph navigationGraph, CharacterInstance agent, Collider edges, List<Creeper> creepers, int maxClimb, ref int availableAdrenaline, out (Edge, Edge) unlocked)
        {
            for (int i = 0; i < edges.Count; i++)
            {
                var (from, opposite) = edges[i];
                from.GetNodes(true, out Node node0, out Node node1);
                int cost = GetAdrenalineCost(navigationGraph, agent, creepers, maxClimb, node0, node1);
                if (cost > availableAdrenaline) continue;
                Edge tempEdge = node0.TempConnect(node1, _weight);
                Edge tempOpposite = opposite != null ? node1.TempConnect(node0, _weight) : null;
                availableAdrenaline -= cost;
                unlocked = (tempEdge, tempOpposite);
                edges.RemoveAt(i);
                return true;
            }

            unlocked = default;
            return false;
        }
        void UnlockEdges(Collider edges)
        {
            foreach ((Edge edge, Edge opposite) in edges)
            {
                edge.GetNodes(true, out Node node0, out Node node1);
                node0.TempConnect(node1, _weight);
                if (opposite == null) continue;
                node1.TempConnect(node0, _weight); 
            }
        }
        /// <summary>
        /// Resets the context before each search so no earlier result leaks in; success means the
        /// path reached the target.
        /// </summary>
        bool HasPath(TacticMapGraph graph, PathContext pathContext, CharacterInstance agent, Node target, int maxClimb)
        {
            pathContext.Reset();
            _pathFactory.FindAndProcessPath(pathContext, graph, agent, target);
            return pathContext.Target == target;
        }

        /// <summary>
        /// Sums the climb price over consecutive path steps, skipping any step within the climb
        /// limit. Returns 0 for paths with fewer than two nodes, or when there is neither the
        /// ability nor a creeper.
        /// </summary>
        int GetAdrenalineCost(PathContext path,  int maxClimb)
        {
            if (path.path.Nodes.Count < 2) return 0;
            using var _ = path.Graph.PoolPropModules(out List<Creeper> propModules);
            DijkstraGraph navigationGraph = path.Graph.NavigationGraph;
            CharacterInstance agent = path.Owner;
            bool hasAbility = agent.HasAbility(_survivalSpecialist);
            bool hasCreepers = !propModules.IsNullOrEmpty();
            if (!hasAbility && !hasCreepers) return 0;
            int cost = 0;
            for (int i = 1; i < path.path.Nodes.Count; i++)
            {
                if (path.HasJumpFrom(i - 1, out int jumpEndIndex))
                {
                    // Together with the loop's own increment, this moves i forward by jumpEndIndex
                    // in total, so steps covered by a jump are not priced.
                    i += jumpEndIndex - 1;
                    continue;
                }
                Node from = path.path.Nodes[i - 1];
                Node to = path.path.Nodes[i];
                if (Mathf.Abs(from.ElevationDeltaTo(to)) <= maxClimb) continue;
                int adrenalineCost = GetAdrenalineCost(navigationGraph, agent, propModules, maxClimb, from, to);
                cost += adrenalineCost;
            }
            
            return cost;
        }
        /// <summary>
        /// With the ability, the price is the excess elevation times the ability rate. A creeper
        /// edge running exactly from→to offers the creeper rate, and the cheaper of the two is
        /// used. Example: delta 5, climb 2, rates 1 and 2 give 3. Without the ability or a matching
        /// creeper, the price is 0.
        /// </summary>
        int GetAdrenalineCost(DijkstraGraph navigationGraph, CharacterInstance agent, List<Creeper> creepers, int maxClimb, Node from, Node to)
        {
            int cost = 0;
            int elevation = Mathf.Abs(from.ElevationDeltaTo(to));
            bool hasAbility = agent.HasAbility(_survivalSpecialist);
            if (hasAbility) cost = (elevation - maxClimb) * (int)_adrenalineCostByElevation;
            if (!creepers.IsNullOrEmpty() &&
                TryGetCreeperEdge(navigationGraph, creepers, from, to, out _, out _))
            {
                int creeperCost = (elevation - maxClimb) * (int)_adrenalineCostByElevationForCreeper;
                if (hasAbility && creeperCost >= cost) return cost;
                return creeperCost;
            }
            return cost;
        }
        /// <summary>
        /// Matches direction exactly, so a creeper edge running to→from is not found.
        /// </summary>
        bool TryGetCreeperEdge(DijkstraGraph graph, List<Creeper> creepers, Node from, Node to, out Creeper creeper, out Edge edge)
        {
            foreach (Creeper c in creepers)
            {
                if (!c.TryGetEdge(graph, out edge)) continue;
                if (from != edge.GetFrom(true)) continue;
                if (to != edge.GetTo(true)) continue;
                creeper = c;
                return true;
            }

            edge = null;
            creeper = null;
            return false;
        }
        void Shuffle(Collider edges)
        {
            edges.Shuffle();
        }
        /// <summary>
        /// Each temporary edge is removed from its source node's connexions, along with its
        /// opposite when there is one.
        /// </summary>
        void ClearTempConnexions(Collider edges)
        {
            foreach ((Edge a, Edge b) in edges)
            {
                a.From.RemoveTempConnexion(a);
                b?.From.RemoveTempConnexion(b);
            }
        }
    }
}
