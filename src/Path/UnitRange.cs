/*
 * Caches one unit's movement and attack ranges on a tactic map so they can be reused until their
 * inputs or the map change. SetUp and SetupAttack record the inputs: pivot node, adrenaline,
 * movement and attack points, and the can-move and can-attack flags. The public collections are
 * filled from outside this class, and ComputedMove/ComputedAttack and the checksum setters are
 * then called on it. NeedsRecomputeMoveRange and NeedsRecomputeAttackRange compare new inputs and
 * a Checksum snapshot to decide staleness, while query methods read targetToAttack and
 * aoeByOrigins. ResetElement clears everything for pool reuse, bumps Version and parks replaced
 * PathContexts in a static set until FreeComputedPaths.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine.Tilemaps;



namespace Rentetor.ValleLia.TacticMap.Path
{
    public class UnitRange: IPoolable
    {
        /// <summary>
        /// Value snapshot of an Edge taken when it was tested. Stored in testedEdgesWeight so the
        /// recorded weight can later be compared with the live edge's current weight.
        /// </summary>
        public struct SEdge : IEquatable<Edge>
        {
            public Node from;
            public Node to;
            public bool blocked;
            public float weight;

            public SEdge(Edge edge)
            {
                from    = edge.From;
                to      = edge.To;
                blocked = edge.Blocked;
                weight  = edge.Weight;
            }

            public bool Equals(Edge other)
            {
                // Nodes are matched by reference, not by value, and the weight uses exact float
                // equality, so any change to the weight makes the snapshot unequal.
                return other != null && ReferenceEquals(from, other.From) && ReferenceEquals(to, other.To) && blocked == other.Blocked && weight == other.Weight;
            }

            public static implicit operator SEdge(Edge edge) => new SEdge(edge);
        }
        /// <summary>
        /// Snapshot of one possible attack: the node the unit attacks from (origin), the node it
        /// aims at (pivot) and the weapon used.
        /// </summary>
        public struct SAttack: IEquatable<AttackContext>
        {
            public Node            origin;
            public Node            pivot;
            public WeaponInstance  weapon;

            public SAttack(AttackContext attack)
            {
                origin = attack.Origin;
                pivot  = attack.Pivot;
                weapon = attack.Weapon;
            }

            public bool Equals(AttackContext? other)
            {
                return other != null && ReferenceEquals(origin, other.Origin) && ReferenceEquals(pivot, other.Pivot) && weapon == other.Weapon;
            }

            public static implicit operator SAttack(AttackContext attack) => new SAttack(attack);
        }

        /// <summary>
        /// Snapshot of map state that a computed range depends on: the revealed room count and
        /// which of the given nodes are occupied. Verify returns false as soon as either differs
        /// from what Set recorded.
        /// </summary>
        public class Checksum
        {
            public        int         roomsCount;
            public        List<Node>  occupiedNodes = new List<Node>(50);
            
            public void  Set(TacticMapGraph graph, List<Node> tested)
            {
                // A missing context or room set counts as 0, so it matches a graph with no
                // revealed rooms.
                roomsCount = graph.RevealedRoomsContext?.RevealedRooms?.Count ?? 0;
                occupiedNodes.Clear();
                graph.FillOccupiedNodes(tested, occupiedNodes);
            }

            public bool  Verify(TacticMapGraph graph, List<Node> tested)
            {
                if ((graph.RevealedRoomsContext?.RevealedRooms?.Count ?? 0) != roomsCount) return false;
                // The occupied list comes from a pool and is handed back when the using block
                // ends, after the comparison.
                using (graph.PoolOccupiedNodes(tested, out List<Node> occupied))
                {
                    if (occupied.Identical(occupiedNodes)==false) return false;
                }
                return true;
            }

            public void  Copy(Checksum checksum)
            {
                roomsCount = checksum.roomsCount;
                occupiedNodes.Synchronize(checksum.occupiedNodes);
            }
        }
    
    
        /// <summary>
        /// These start true, but ResetElement and ResetAttack set them to false, so a reused
        /// instance needs SetUp or SetupAttack before it is used again.
        /// </summary>
        private bool                              _canMove                = true;
        private bool                              _canAttack              = true;
        private Node                              _pivot;
        private int                               _adrenaline;
        private int                               _mp;
        private bool                              _moveComputed;
        private int                               _ap;
        private bool                              _attackComputed;
        private Checksum?                         _checkMove;
        private Checksum?                         _checkAttack;
        /// <summary>
        /// Checksums are created lazily on first access, so a range that is never checked allocates
        /// none.
        /// </summary>
        private Checksum                          CheckMove   => _checkMove   ??= new Checksum();
        private Checksum                          CheckAttack => _checkAttack ??= new Checksum();

        /// <summary>
        /// Incremented by every ResetElement, so a caller holding an older value can tell the range
        /// was reset or reused since it was read.
        /// </summary>
        public int                                      Version { get; private set; }
        public int                                      maxVerticalClimb;
        public List<Node>                               moveNodes           = new List<Node>(100);
        public Dictionary<Node, bool>                   momentum            = new Dictionary<Node, bool>(100);
        /// <summary>
        /// Maps each node examined during the move computation to its Blocked state at that time;
        /// NodesChanged compares it with the live state.
        /// </summary>
        public Dictionary<Node, bool>                   testedNodes         = new Dictionary<Node, bool>(500);
        public Dictionary<Edge, SEdge>                  testedEdgesWeight   = new Dictionary<Edge, SEdge>(500);
        public Dictionary<Node, int>                    testedNodesElevation= new Dictionary<Node, int>(500);
        public List<SEdge>                              validEdges          = new List<SEdge>(500);
        public List<Node>                               attackNodes         = new List<Node>(100);
        public List<Node>                               aoeNodes            = new List<Node>(100);
        public Dictionary<Node, PathContext>            computedPaths       = new Dictionary<Node, PathContext>(500);
        public Dictionary<Node, bool>                   computedValidPaths  = new Dictionary<Node, bool>(500);
        /// <summary>
        /// Maps a node to every attack whose area reaches it. Attacks whose pivot equals the key
        /// aim at that node directly. The lists are pooled and are freed by ResetAttack.
        /// </summary>
        public Dictionary<Node, PoolableList<SAttack>>  targetToAttack      = new Dictionary<Node, PoolableList<SAttack>>(500);
        public Dictionary<Node, PoolableList<Node>>     aoeByOrigins        = new Dictionary<Node, PoolableList<Node>>(500);
        
        
        /// <summary>
        /// Also sets _canAttack to false, so SetupAttack must run again before the attack range is
        /// recomputed.
        /// </summary>
        public void              ResetAttack()
        {
            _canAttack    = false;
            _attackComputed = false;
            _ap           = 0;
            attackNodes.Clear();
            aoeNodes.Clear();
            targetToAttack.FreeValuesAndClear();
            aoeByOrigins.FreeValuesAndClear();
        }
        public void              SetupAttack(CharacterInstance unit)      => SetupAttack(unit.CanAttack(), unit.AttackPoints);
        public void              SetupAttack(bool canAttack, int ap)
        {
            _canAttack = canAttack;
            _ap        = ap;
        }
        public void              SetUp(CharacterInstance unit)            => SetUp(unit.CurrentNode, unit.Adrenaline,unit.CanMove(),unit.MovementPoints,unit.CanAttack(),unit.AttackPoints);
        /// <summary>
        /// Vehicles have no adrenaline, so 0 is passed.
        /// </summary>
        public void              SetUp(VehicleInstance unit)              => SetUp(unit.CurrentNode, 0, unit.CanMove(),unit.MovementPoints,unit.CanAttack(),unit.AttackPoints);
        public void              SetUp(Node pivot, int adrenaline, bool canMove,int mp,bool  canAttack,int ap)
        {
            _pivot    = pivot;
            _adrenaline = adrenaline;
            _canMove    = canMove;
            _mp      = mp;
            _canAttack = canAttack;
            _ap        = ap;
        }

        /// <summary>
        /// ResetElement runs first, so the AddRange calls start from empty collections. Its Version
        /// increment is then overwritten with the source's Version.
        /// </summary>
        public void Copy(UnitRange range)
        {
            ResetElement();
            _pivot        = range._pivot;
            _adrenaline     = range._adrenaline;
            _moveComputed = range._moveComputed;
            _attackComputed = range._attackComputed;
            _canMove      = range._canMove;
            _mp           = range._mp;
            _canAttack    = range._canAttack;
            _ap           = range._ap;
            maxVerticalClimb = range.maxVerticalClimb;
            moveNodes.AddRange(range.moveNodes);
            momentum.AddRange(range.momentum);
            testedNodes.AddRange(range.testedNodes);
            testedNodesElevation.AddRange(range.testedNodesElevation);
            testedEdgesWeight.AddRange(range.testedEdgesWeight);
            validEdges.AddRange(range.validEdges);
            attackNodes.AddRange(range.attackNodes);
            aoeNodes.AddRange(range.aoeNodes);
            // PathContext references are shared with the source. If both ranges later reset, each
            // adds them to AllComputedPaths, and the HashSet keeps each only once.
            computedPaths.AddRange(range.computedPaths);
            computedValidPaths.AddRange(range.computedValidPaths);
            // Each entry gets a new pooled list filled from the source list instead of sharing the
            // source's PoolableList, which the source frees on its own reset.
            foreach (KeyValuePair<Node, PoolableList<SAttack>> pair in range.targetToAttack) targetToAttack[pair.Key] = pair.Value.List.Pool();
            foreach (KeyValuePair<Node, PoolableList<Node>> pair in range.aoeByOrigins) aoeByOrigins[pair.Key] = pair.Value.List.Pool();
            Version      = range.Version;
            CheckMove.Copy(range.CheckMove);
            CheckAttack.Copy(range.CheckAttack);
        }

        public void SetMoveChecksum(TacticMapGraph graph)
        {
            // The using has no braces, so the pooled key list stays alive only for the Set call
            // below it.
            using (testedNodes.Keys.Pool(out List<Node> nodes))
            CheckMove.Set(graph, nodes);
        }
        public void SetAttackChecksum(TacticMapGraph graph) => CheckAttack.Set(graph, attackNodes);
        
        /// <summary>
        /// Cheap field comparisons short-circuit before the map check. Example: the same pivot, mp
        /// 5 and adrenaline, but one more room revealed since SetMoveChecksum; the room count
        /// differs, so Verify fails and this returns true.
        /// </summary>
        public bool NeedsRecomputeMoveRange(Node pivot,int adrenaline, bool canMove, int mp,TacticMapGraph graph)
        {
            if (!_moveComputed || !ReferenceEquals(pivot, _pivot) || _canMove!=canMove || _mp != mp || _adrenaline != adrenaline) return true;
            using (testedNodes.Keys.Pool(out List<Node> nodes))
            return CheckMove.Verify(graph, nodes)==false;
        }
        public bool NeedsRecomputeAttackRange(Node pivot, bool canAttack, int ap, TacticMapGraph graph)
        {
            // Unlike the move check, adrenaline is not compared, and occupancy is checked over
            // attackNodes rather than the tested nodes.
            return !_attackComputed || !ReferenceEquals(pivot, _pivot) || _canAttack!=canAttack || _ap != ap || CheckAttack.Verify(graph, attackNodes)==false;
        }
        public bool HasMomentum(Node node) => momentum.TryGetValue(node, out bool e) && e;
        /// <summary>
        /// Linear scan of validEdges that appends matches to edges without clearing it first.
        /// </summary>
        public void FillValidEdges(Node node,List<SEdge> edges)
        {
            foreach (SEdge eEdge in validEdges)
            {
                if (ReferenceEquals(eEdge.from, node)) edges.Add(eEdge);
            }
        }
        public bool HasValidPathTo(Node node) => computedValidPaths.TryGetValue(node, out bool valid) && valid;
        public void ComputedMove()
        {
            _moveComputed = true;
        }

        /// <summary>
        /// A dodge value is returned only when a path to the target exists and is marked valid.
        /// Otherwise dodge is 0 and the result is false.
        /// </summary>
        public bool TryGetDodge(Node target, out int dodge)
        { 
            if (computedValidPaths.TryGetValue(target, out bool valid) && valid && computedPaths.TryGetValue(target, out PathContext path))
            {
                dodge = path.Surge;
                return true;
            }
            dodge = 0;
            return false;
        }
        /// <summary>
        /// Returns 0 both when no valid path exists and when the path's Surge is 0; use TryGetDodge
        /// to tell these apart.
        /// </summary>
        public int GetDodge(Node target)
        {
            TryGetDodge(target, out int dodge);
            return dodge;
        }
        public void ComputedAttack()
        {
            _attackComputed = true;
        }
        /// <summary>
        /// The caller owns the returned pool and must dispose it to give the attacks list back.
        /// </summary>
        public PoolableList<SAttack> PoolAttackWithTargetInAoe(Node target, out List<SAttack> attacks)
        {
            PoolableList<SAttack> pool = PoolableList<SAttack>.Pool(out attacks);
            FillAttackWithTargetInAoe(target, attacks);
            return pool;
        }
        public void FillAttackWithTargetInAoe(Node target, ICollection<SAttack> attacks)
        {
            // Null and duplicate entries are skipped, so repeated calls into the same collection
            // do not add the same attack twice.
            if (targetToAttack.TryGetValue(target, out var list)) attacks.AddRangeNotNullNoDuplicate(list.List);
        }
        public void FillAttackAoeWithOrigin(Node origin, ICollection<Node> aoeNodes)
        {
            if (origin != null &&  aoeByOrigins.TryGetValue(origin, out var list)) aoeNodes.AddRangeNotNullNoDuplicate(list.List);
        }
        /// <summary>
        /// Scans every target's list without de-duplicating. A pivot reached by several stored
        /// attacks from this origin, or an attack listed under several targets, is added once per
        /// occurrence.
        /// </summary>
        public void FillAttackPivotsWithOrigin(Node origin, ICollection<Node> pivots)
        {
            foreach (PoolableList<SAttack> list in targetToAttack.Values)
            {
                foreach (SAttack attack in list.List)
                {
                    if (ReferenceEquals(attack.origin, origin)) pivots.Add(attack.pivot);
                }
            }
        }
        public PoolableList<Node> PoolOriginsAttackTargetInAoe(Node target, out List<Node> origins)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out origins);
            FillOriginsAttackTargetInAoe(target, origins);
            return pool;
        }
        public PoolableHashSet<Node> PoolHashOriginsAttackTargetInAoe(Node target, out HashSet<Node> origins)
        {
            PoolableHashSet<Node> pool = PoolableHashSet<Node>.Pool(out origins);
            FillOriginsAttackTargetInAoe(target, origins);
            return pool;
        }
        /// <summary>
        /// Collects origins of every attack whose area covers the target, including attacks aimed
        /// at another pivot.
        /// </summary>
        public void FillOriginsAttackTargetInAoe(Node target, ICollection<Node> origins)
        {
            if (targetToAttack.TryGetValue(target, out var list))
            {
                foreach (var attack in list.List)
                {
                    origins.AddNotNullNoDuplicate(attack.origin);
                }
            }
        }
        public PoolableList<Node> PoolOriginsAttackTargetInRange(Node target, out List<Node> origins)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out origins);
            FillOriginsAttackTargetInRange(target, origins);
            return pool;
        }
        public PoolableHashSet<Node> PoolHashOriginsAttackTargetInRange(Node target, out HashSet<Node> origins)
        {
            PoolableHashSet<Node> pool = PoolableHashSet<Node>.Pool(out origins);
            FillOriginsAttackTargetInRange(target, origins);
            return pool;
        }
        /// <summary>
        /// Narrower than FillOriginsAttackTargetInAoe: only origins of attacks whose pivot is the
        /// target itself are collected.
        /// </summary>
        public void FillOriginsAttackTargetInRange(Node target, ICollection<Node> origins)
        {
            if (targetToAttack.TryGetValue(target, out var list))
            {
                foreach (var attack in list.List)
                {
                    if (ReferenceEquals(attack.pivot, target)) origins.AddNotNullNoDuplicate(attack.origin);
                }
            }
        }

        /// <summary>
        /// Returns true if any recorded blocked flag, elevation or edge weight differs from the
        /// live value. The checks run in that order and stop at the first difference.
        /// </summary>
        private bool NodesChanged()
        {
            foreach (KeyValuePair<Node, bool> e in testedNodes)
            {
                if (e.Key.Blocked != e.Value) return true;
            }
            foreach (KeyValuePair<Node, int> e in testedNodesElevation)
            {
                if (e.Key.Elevation() != e.Value) return true;
            }
            foreach (KeyValuePair<Edge, SEdge> e in testedEdgesWeight)
            {
                if (e.Key.Weight != e.Value.weight) return true;
            }

            return false;
        }

        public void Prepare()
        {
            
        }
        /// <summary>
        /// Clears all state for pool reuse. Computed paths are moved into the shared static set
        /// rather than discarded, and stay there until FreeComputedPaths.
        /// </summary>
        public void ResetElement()
        {
            ResetAttack();
            maxVerticalClimb = 0;
            moveNodes.Clear();
            momentum.Clear();
            _pivot        = null;
            _canMove      = false;
            _mp           = 0;
            _adrenaline     = 0;
            testedNodes.Clear();
            testedNodesElevation.Clear();
            testedEdgesWeight.Clear();
            validEdges.Clear();
            AllComputedPaths.AddRangeNotNull(computedPaths.Values);
            computedPaths.Clear();
            computedValidPaths.Clear();
            _moveComputed   = false;
            _attackComputed = false;
            Version         = Version + 1;
        }
        
        
        /// <summary>
        /// Static and shared by every UnitRange instance; created lazily through AllComputedPaths.
        /// </summary>
        private static HashSet<PathContext> _allPaths;
        private static HashSet<PathContext>  AllComputedPaths => _allPaths ??= new HashSet<PathContext>();
       
        
        
        
        /// <summary>
        /// Frees and clears the PathContexts that every reset has collected, across all instances
        /// at once.
        /// </summary>
        public static void FreeComputedPaths() => AllComputedPaths.FreeAndClear();

    }
}
