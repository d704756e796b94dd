/*
 * Fills an attack's range context with the nodes it can reach, then sets the attack's direction.
 * Compute first honours a copied range context, then tries three ability-driven shortcuts: the
 * whole graph, the attacker's own node, or the pivot alone. Otherwise it explores either a square
 * of Manhattan distances or four straight lines from the origin. Each step looks up a node and
 * applies obstacle and altitude rules to decide two things: whether the node is added, and whether
 * line of sight continues past it. A node created over void may stand in for it. Extended-graph
 * nodes found along the way are copied into the attack's extend graph.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "RangeComputer", menuName = "ValleLia/TacticMap/Attack/RangeComputer")]
    public class RangeComputer : AttackComputer
    {
        [SerializeField] private AoeComputer _aoeComputer;
        
        [Header("Exploration")]
        [SerializeField] private List<Ability> _attackOverObstacle;
        [SerializeField] private AttackRangeOverVoid _rangeOverVoid;
        [SerializeField] private List<Ability> _dontStopAtDestructibles;
        
        [Header("Behaviour override")]
        [SerializeField] private List<Ability> _squareRange;
        [SerializeField] private Ability _cumulativeRange;
        [SerializeField] private Ability _forcePivotInRange;
        [SerializeField] private Ability _ubiquitousRange;
        [SerializeField] private Ability _forceAttackDirectionAttackerDirection;
        [SerializeField] private Ability _kamikaze;
        
        /// <summary>
        /// Builds the exploration flags from the attack's abilities, then walks the single given
        /// direction.
        /// </summary>
        public void ExploreDirection(AttackContext attack, Node center, AttackRangeContext rangeContext, 
            EDirection direction, Vector2Int range)
        {
            var parameters = GetParameters(attack, range);
            ExploreDirection(attack, center, rangeContext, direction, parameters);
        }
        
        /// <summary>
        /// Walks outward one cell at a time up to range.y. Cells closer than range.x are never
        /// added, but they still run the line-of-sight check, so a blocker inside the minimum range
        /// ends the whole line.
        /// </summary>
        public void ExploreDirection(AttackContext attack, Node center, AttackRangeContext rangeContext, 
            EDirection direction, SExplorationParameters parameters)
        {
            var graph = attack.Graph;
            var attacker = attack.Attacker;
            var maxRange = parameters.range.y;
            var cumulativeRange = parameters.cumulativeRange;
            var canUseNodeOverVoid = parameters.canUseNodeOverVoid;
            // Captured once so that every void node created along this line sits at the center's
            // elevation.
            var elevation = center.Elevation();
            var overObstacle = parameters.overObstacle;
            
            for (var i = 1; i <= maxRange; i++)
            {
                var offset = center.Coordinates + TilemapGraphComputer.GetCoordinatesOffset(direction, i);
                var node = GetNode(graph, direction, overObstacle, center, i, offset);

                // Runs on every step, including steps below the minimum range.
                if (node != null && graph.IsExtendedNode(node))
                {
                    attack.ExtendGraph.AddNode(node);
                }
                
                // The return value says whether exploration may continue past this cell; addNode
                // says whether the cell itself is in range.
                var hasLineOfSight = TryAddNodeToRange(attack, center, node, graph, attacker, parameters, out var addNode);
                if (i >= parameters.range.x)
                {
                    if (addNode)
                    {
                        rangeContext.Add(node, direction);
                    }
                    else if (hasLineOfSight && canUseNodeOverVoid && TryGetOrCreate(attack, node, elevation, out node))
                    {
                        // Here the cell was not added but sight continues, so a node over void at
                        // the center's elevation is used instead when allowed.
                        rangeContext.Add(node, direction);
                    }
                }

                // The check happens after the cell may have been added, so a destructible can be
                // in range while hiding everything behind it.
                if (!hasLineOfSight)
                {
                    return;
                }

                // Each in-range cell holding a valid target extends the line by another full
                // range.y. Example: with range (1,3), a target at step 2 raises maxRange to 6;
                // another target at step 5 raises it to 9.
                if (cumulativeRange && addNode && _aoeComputer.HasValidTarget(attack, node))
                {
                    maxRange += parameters.range.y;
                }
            }
        }

        /// <summary>
        /// Reports false at once for non-aligned nodes. Otherwise it explores only the one
        /// direction toward the target, using a pooled attack that is returned when the method
        /// exits.
        /// </summary>
        public bool IsInRange(SAContext context, Node origin, SExplorationParameters parameters, Node target)
        {
            using var attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(context.tacticMap, context.user, target, target);
            if (!origin.IsAligned(target))
            {
                return false;
            }
            
            var direction = origin.DirectionToNotAligned(target);

            ExploreDirection(attack, origin, attack.RangeContext, direction, parameters);

            return attack.RangeContext.Contains(target);
        }

        public AttackContext PoolRange(TacticMapGraph graph, CharacterInstance user)
        {
            return PoolRange(graph, user, null);
        }
        
        /// <summary>
        /// Pools an attack centred on the user's current node and runs Apply on it. The returned
        /// context comes from the pool, so the caller is responsible for returning it.
        /// </summary>
        public AttackContext PoolRange(TacticMapGraph graph, CharacterInstance user, List<AttackContext> previous)
        {
            var attack = StaticPooler<AttackContext>.Get();
            attack.TryReset(graph, user, user.CurrentNode, user.CurrentNode);
            // Duplicate previous attacks are skipped.
            attack.PreviousAttacks.AddRangeNotNullNoDuplicate(previous);
            Apply(attack);
            // Previous attacks are seen only during Apply and are cleared before the context is
            // handed out.
            attack.PreviousAttacks.Clear();
            return attack;
        }

        protected override void Compute(AttackContext attack)
        {
            // A copied range context already holds its nodes, so only the direction toward the
            // pivot is derived.
            if (attack.RangeContext.IsCopy)
            {
                var direction = attack.RangeContext.Direction(attack.Pivot);
                attack.SetDirection(direction);
                return;
            }
            
            // Evaluated in this order with short-circuiting, so if an attack has several of these
            // abilities, the first one wins.
            if (Ubiquitous(attack) 
                || Kamikaze(attack) 
                || ForcePivotInRange(attack))
            {
                return;
            }

            Explore(attack);
            SetDirection(attack);
        }
        
        /// <summary>
        /// Adds every node of the graph, each labelled with its direction from the origin, with no
        /// distance or line-of-sight check.
        /// </summary>
        private bool Ubiquitous(AttackContext attack)
        {
            if (!attack.HasAbility(_ubiquitousRange))
            {
                return false;
            }

            var center = attack.Origin;
            foreach (var node in attack.Graph.NodesHash)
            {
                var direction = center.DirectionToNotAligned(node);
                attack.RangeContext.Add(node, direction);
            }

            attack.SetDirection(attack.Origin.DirectionToNotAligned(attack.Pivot));

            return true;
        }

        private bool Kamikaze(AttackContext attack)
        {
            if (!attack.HasAbility(_kamikaze))
            {
                return false;
            }

            var dir = attack.Attacker.CurrentDirection;

            // TOP is the fallback so that both the range context and the attack get a concrete
            // direction.
            if (dir == EDirection.NONE) dir = EDirection.TOP;

            // The range becomes the attack's origin node alone.
            attack.RangeContext.Add(attack.Origin, dir);
            attack.SetDirection(dir);
            return true;
        }

        /// <summary>
        /// Puts the pivot in range without any distance or line-of-sight test.
        /// </summary>
        private bool ForcePivotInRange(AttackContext attack)
        {
            if (!attack.HasAbility(_forcePivotInRange))
            {
                return false;
            }

            var direction = attack.Origin.DirectionToNotAligned(attack.Pivot);
            attack.RangeContext.Add(attack.Pivot, direction);
            attack.SetDirection(direction);
            return true;
        }

        private void Explore(AttackContext attack)
        {
            var center = attack.Origin;
            var range = attack.Range;
            var rangeContext = attack.RangeContext;
            
            // Any square-range ability replaces the four-line exploration entirely.
            if (attack.HasAnyAbility(_squareRange))
            {
                ExploreSquare(attack, center, rangeContext, range);
            }
            else
            {
                var parameters = GetParameters(attack, range);
                
                ExploreDirection(attack, center, rangeContext, EDirection.TOP, parameters);
                ExploreDirection(attack, center, rangeContext, EDirection.RIGHT, parameters);
                ExploreDirection(attack, center, rangeContext, EDirection.BOTTOM, parameters);
                ExploreDirection(attack, center, rangeContext, EDirection.LEFT, parameters);
            }

            // A minimum range of 0 also puts the center in range, labelled TOP.
            if (range.x == 0)
            {
                rangeContext.Add(center, EDirection.TOP);
            }
        }

        private SExplorationParameters GetParameters(AttackContext attack, Vector2Int range)
        {
            var isCumulative = attack.HasAbility(_cumulativeRange);
            var canUseNodeOverVoid = _rangeOverVoid.CheckIncludeNodes(attack);
            var overObstacle = attack.HasAnyAbility(_attackOverObstacle);
            var dontStopAtDestructibles = attack.HasAnyAbility(_dontStopAtDestructibles);

            return new SExplorationParameters
            {
                range = range, 
                cumulativeRange = isCumulative,
                canUseNodeOverVoid = canUseNodeOverVoid,
                overObstacle = overObstacle,
                dontStopAtDestructibles = dontStopAtDestructibles
            };
        }

        public struct SExplorationParameters
        {
            public bool cumulativeRange;
            public bool canUseNodeOverVoid;
            public bool overObstacle;
            public bool dontStopAtDestructibles;
            public Vector2Int range;
        }

        /// <summary>
        /// Without overObstacle, the extended graph is searched by coordinate first, and the
        /// navigation graph neighbour is the fallback. With overObstacle, the neighbour comes first
        /// and is replaced by the extended-graph lookup when it is deactivated.
        /// </summary>
        private Node GetNode(TacticMapGraph tacticMapGraph, EDirection direction, bool overObstacle, 
            Node center, int i, Vector3Int coordinates)
        {
            if (overObstacle || !tacticMapGraph.TryGetNodeByCoordinate(tacticMapGraph.ExtendGraph, 
                    coordinates, out var node))
            {
                node = center.DistantNeighbour(tacticMapGraph.NavigationGraph, direction, i);
            }
            
            if (overObstacle && node != null && node.Deactivated)
            {
                tacticMapGraph.TryGetNodeByCoordinate(tacticMapGraph.ExtendGraph, coordinates, out node);
            }

            // When the found node is on another z than the center, a boss node with the same 2D
            // coordinates at the center's z is returned instead.
            if (node != null && node.z != center.z)
            {
                using var _ = tacticMapGraph.PoolBossNodes(out var list);
                foreach (var boss in list)
                {
                    if (boss.Check2DCoordinates(node.Coordinates) && boss.z == center.z)
                    {
                        return boss;
                    }
                }
            }
            
            return node;
        }

        /// <summary>
        /// Refuses a missing node or one above the given elevation; otherwise gets or creates a
        /// node at the same 2D coordinates at that elevation. Example: at elevation 2, a node at
        /// elevation 0 yields a node lifted to 2, while a node at elevation 3 is refused.
        /// </summary>
        private bool TryGetOrCreate(AttackContext attack, Node n, int elevation, out Node node)
        {
            if (n == null || n.Elevation() > elevation)
            {
                node = null;
                return false;
            }
            
            return attack.TryGetOrCreate(n.Coordinates.SetZ(elevation), out node);
        }

        /// <summary>
        /// A null cell is not added but does not block sight. Obstacle rules apply only when the
        /// obstacle was not destroyed by a previous attack and no boss stands on the node.
        /// </summary>
        private bool TryAddNodeToRange(AttackContext attack, Node center, Node n, TacticMapGraph graph, 
            CharacterInstance attacker, SExplorationParameters parameters, out bool addNode)
        {
            addNode = false;
            if (n == null)
            {
                return true;
            }

            if (graph.TryFindPropModule<Obstacle>(n, out var obstacle) 
                && !attack.DestroyedByPreviousAttacks(obstacle)
                && !graph.TryGetBossOnNode(n, out _))
            {
                return TryAddObstacle(center, n, graph, attacker, obstacle, parameters, out addNode);
            }

            return TryAddNoObstacle(attack, center, n, graph, attacker, parameters, out addNode);
        }

        /// <summary>
        /// Level-design holes are in range and transparent. A basket whose snake is out blocks
        /// adding but not sight. A destructible at a matching altitude is added, and with
        /// dontStopAtDestructibles the line always continues past it. Otherwise the obstacle's own
        /// line-of-sight test decides.
        /// </summary>
        private bool TryAddObstacle(Node center, Node n, TacticMapGraph graph, CharacterInstance attacker, 
            Obstacle obstacle, SExplorationParameters parameters, out bool addNode)
        {
            if (obstacle.IsLevelDesignHole())
            {
                addNode = true;
                return true;
            }
            
            if (obstacle.TryGetModule<SnakeBasket>(out var snakeBasket) && snakeBasket.SnakeIsOut)
            {
                addNode = false;
                return true;
            }

            var hasDestructible = graph.TryFindPropModule<Destructible>(n, out var destructible);
            
            addNode = false;
            if (hasDestructible && CheckAltitude(center, n, parameters))
            {
                addNode = true;
                
                if (parameters.dontStopAtDestructibles)
                {
                    return true;
                }
            }

            if (NodeBlocksLineOfSightForAttacker(center, obstacle, n, attacker, parameters))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The cell is added when it passes the altitude check and any of these holds: void is
        /// allowed, it is not an extended node, it holds a destructible, or a boss stands on it. A
        /// higher cell without overObstacle ends the line. A higher destructible at the same ground
        /// altitude is added first, and the line continues past it with dontStopAtDestructibles or
        /// when previous attacks already killed it.
        /// </summary>
        private bool TryAddNoObstacle(AttackContext attack, Node center, Node n, TacticMapGraph graph, 
            CharacterInstance attacker, SExplorationParameters parameters, out bool addNode)
        {
            addNode = false;
            if ((parameters.canUseNodeOverVoid 
                 || !graph.IsExtendedNode(n) 
                 || graph.HasPropModule<Destructible>(n)
                 || graph.TryGetBossOnNode(n, out _)) 
                && CheckAltitude(center, n, parameters))
            {
                addNode = true;
            }
            else if (!parameters.overObstacle && n.GetAltitude() > center.GetAltitude())
            {
                // Only reached for cells higher than the center; every path through this branch
                // except the two early returns stops the line.
                if (graph.TryFindPropModule<Destructible>(n, out var destructible) 
                    && CheckDestructibleAltitude(center, n, destructible))
                {
                    addNode = true;
                    if (parameters.dontStopAtDestructibles)
                    {
                        return true;
                    }
                    if (attack.KilledByPreviousAttacks(destructible))
                    {
                        return true;
                    }
                }
                return false;
            }

            // Cells that fail the add test but are not higher than the center leave sight open.
            return true;
        }
        
        private bool NodeBlocksLineOfSightForAttacker(Node origin, Obstacle obstacle, Node node, 
            CharacterInstance attacker, SExplorationParameters parameters)
        {
            // Attacks over obstacles only test vertical blocking on the node itself.
            if (parameters.overObstacle)
            {
                return obstacle.BlocksLineOfSightVertical(node);
            }
            
            return obstacle.BlocksLineOfSight(origin, node);
        }

        private bool CheckAltitude(Node origin, Node target, SExplorationParameters parameters)
        {
            // Attacks over obstacles ignore altitude differences entirely.
            if (parameters.overObstacle)
            {
                return true;
            }
            return origin.HasSameAltitude(target);
        }

        private bool CheckDestructibleAltitude(Node origin, Node target, Destructible destructible)
        {
            // SetGroundElevation is called on the destructible just before the altitude
            // comparison.
            destructible.SetGroundElevation();
            return origin.HasSameAltitude(target);
        }

        /// <summary>
        /// Scans every offset of a square of side 2*range.y+1 and keeps those whose Manhattan
        /// distance passes the range check; for example, offset (2,-1) has distance 3. Each cell is
        /// judged alone, so one blocked cell does not hide the cells behind it.
        /// </summary>
        private void ExploreSquare(AttackContext attack, Node center, AttackRangeContext rangeContext, Vector2Int range)
        {
            var graph = attack.Graph;
            var attacker = attack.Attacker;
            var parameters = GetParameters(attack, range);
            
            for (var i = -range.y; i <= range.y; i++)
            {
                for (var j = -range.y; j <= range.y; j++)
                {
                    if (!(Mathf.Abs(i) + Mathf.Abs(j)).InRange(range.x, range.y, false)) continue;
                    
                    var direction = new Vector3Int(i, j, 0);
                    // The topmost node at those 2D coordinates is used, whatever its height.
                    var n = graph.GetHighestNodeAt2dCoordinates(center.BaseCoordinates + direction);
                    
                    var hasLineOfSight = TryAddNodeToRange(attack, center, n, graph, attacker, parameters, out var addNode);
                    if (addNode)
                    {
                        rangeContext.Add(n, direction.GetDirection());
                        if (graph.IsExtendedNode(n))
                        {
                            attack.ExtendGraph.AddNode(n);
                        }
                    }
                    else if (hasLineOfSight 
                             && !addNode 
                             && parameters.canUseNodeOverVoid 
                             && n != null 
                             && attack.TryGetOrCreate(direction + center.Coordinates, out n))
                    {
                        rangeContext.Add(n, direction.GetDirection());
                        if (graph.IsExtendedNode(n))
                        {
                            attack.ExtendGraph.AddNode(n);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With the forcing ability, the attacker's facing is used even when the pivot lies
        /// elsewhere.
        /// </summary>
        private void SetDirection(AttackContext attack)
        {
            EDirection direction;
            if (attack.HasAbility(_forceAttackDirectionAttackerDirection))
            {
                direction = attack.Attacker.CurrentDirection;
            }
            else
            {
                direction = attack.RangeContext.Direction(attack.Pivot);
            }
            attack.SetDirection(direction);
        }
    } 
}
