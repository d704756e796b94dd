/*
 * Caches, per board state, the nodes each unit and vehicle can reach and the nodes each unit can
 * attack or hit with area effects, so callers can query ranges without running pathfinding again.
 * The cache is a stack of RangeCache entries, each tagged with the tactic map history entry it was
 * built for, and queries read the newest entry. ComputeCache first checks validity against the
 * map, the history and each stored move checksum. When anything is stale it pushes a copy of the
 * previous entry, then recomputes the units and vehicles whose checksums no longer match, or all
 * of them after a room reveal or removal. Work is spread out by yielding after each tested node,
 * and an empty vehicle borrows a hidden dummy character as its occupant.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    /// <summary>
    /// Contains a list of cached ranges per board state.
    /// Ranges are cached by unit
    /// </summary>
    [CreateAssetMenu(fileName = "UnitsRangeCache", menuName = "ValleLia/TacticMap/Path/UnitsRangeCache")]
    public class UnitsRangeCache : RentetorScriptableObject
    {
        #region FIELDS ------------------------------------------------------------------------------------------------
        // Inherent to TacticMap
        [SerializeField] private TacticMapFlowManager _flow;
        /// <summary>
        /// Player and enemy parties whose instances are gathered, players first, for each full
        /// recompute; the first player instance also gets the single retry in ComputeMoveRange.
        /// </summary>
        [SerializeField] private CharacterParty _playerTeam;
        [SerializeField] private CharacterParty _enemyTeam;
        /// <summary>
        /// Default path factory, used for player units not on a bonus move, for vehicles and for
        /// the graph built in ComputeCacheMoveOnly.
        /// </summary>
        [SerializeField] private PathFactory _pathFactory;
        /// <summary>
        /// GetPathFactory picks this one for enemies, and the bonus factory for units on a bonus
        /// move.
        /// </summary>
        [SerializeField] private PathFactory _aiPathFactory;
        [SerializeField] private PathFactory _bonusPathFactory;
        /// <summary>
        /// Characteristic read into each range's maxVerticalClimb before a unit's move exploration.
        /// </summary>
        [SerializeField] private Characteristic _maxVerticalClimb;
        [SerializeField] private SewerDrainsComputer _sewerDrains;
        /// <summary>
        /// Caps exploration at ceil(_mpMultiplier * movement points); with 2 and 5 points, rings up
        /// to distance 10 are tried.
        /// </summary>
        [SerializeField] private float _mpMultiplier = 2;
        /// <summary>
        /// Exploration stops after this many consecutive distance rings add no new reachable node.
        /// </summary>
        [SerializeField] private int _consecutiveEmptyExpandsBeforeStopExploring = 2;

        // Inherent to the attack stuff
        [SerializeField] private AttackFactory _aiAttackFactory;
        /// <summary>
        /// Supplies the weapons that can fire; only the first one found is used for attack ranges.
        /// </summary>
        [SerializeField] private EquipWeapon _equipWeapon;
        [SerializeField] private AoeComputer _aoeComputer;
        /// <summary>
        /// Weapons carrying this ability are skipped by attack range computation.
        /// </summary>
        [SerializeField] private Ability _ubiquitousRange;

        // Inherent to this class
        [SerializeField] private CharacterInstance _dummyPrefab;
        /// <summary>
        /// When set, enemies get no range created or updated during full recomputes.
        /// </summary>
        [SerializeField] private bool _ignoreEnemies;
        /// <summary>
        /// Units matching these sheets are the ones LockedDirection reports.
        /// </summary>
        [SerializeField] private List<EnemySheet> _lockedDirectionEnemies;
        /// <summary>
        /// Player units compute attack ranges only when their sheet is in this list; enemies always
        /// do.
        /// </summary>
        [SerializeField] private List<CharacterSheet> _playersComputeAttack;
        /// <summary>
        /// Stack of cached board states, oldest first; the last entry is the one queries and
        /// computations use.
        /// </summary>
        private List<RangeCache> _cache;
        private CharacterInstance _dummy; // For boats
        /// <summary>
        /// Map seen by the last IsValid call; a different map wipes the whole cache.
        /// </summary>
        private TacticMapGraph _latestMap;
        private TacticMapGraph _graphOverride;
        /// <summary>
        /// Shared stopwatch timing one move or attack computation at a time, started in the compute
        /// methods and stopped in LogMoveRange or at the end of the unit attack computation.
        /// </summary>
        private Stopwatch _sw;
        private ComputeAllStats _stats;

        /// <summary>
        /// Created lazily, with room for ten entries.
        /// </summary>
        private List<RangeCache> Cache => _cache ?? (_cache = new List<RangeCache>(10));
        private CharacterInstance Dummy
        {
            get
            {
                // The dummy is instantiated from the prefab and hidden the first time it is
                // needed, and again whenever IsNull reports it missing.
                if (_dummy.IsNull())
                {
                    _dummy = Instantiate(_dummyPrefab);
                    _dummy.Hide();
                }
                return _dummy;
            }
        }
        /// <summary>
        /// Graph that every computation and checksum runs against: the override when set, otherwise
        /// the flow manager's map.
        /// </summary>
        private TacticMapGraph TacticMap => _graphOverride == null ? _flow.TacticMap : _graphOverride;
        private Stopwatch sw => _sw ?? (_sw = new Stopwatch());
        private ComputeAllStats Stats => _stats ?? (_stats = new ComputeAllStats());

        /// <summary>
        /// Per-pass counters for the ComputeAll summary log; durations are in milliseconds, cleared
        /// at the start of each pass and added to by LogMoveRange and the unit attack computation.
        /// </summary>
        private class ComputeAllStats
        {
            public int pathsCount = 0;
            public float pathDuration = 0;
            public int attacksCount = 0;
            public float attackDuration = 0;
            public float totalDuration => pathDuration + attackDuration;
            public void Clear()
            {
                pathsCount = 0;
                pathDuration = 0;
                attacksCount = 0;
                attackDuration = 0;
            }
        }
        #endregion

        #region API ---------------------------------------------------------------------------------------------------
        /// <summary>
        /// Attempts at returning a unit's range. 
        /// It will try to get it for the current map state.
        /// Returns false if the current cache doesn't contain a range for that unit.
        /// </summary>
        public bool TryGetRange(CharacterInstance unit, out UnitRange range)
        {
            // Only the newest board state is read; older entries are kept so CheckCacheValidity
            // can fall back to them when the board returns to an earlier state.
            RangeCache cache = Cache.Last();
            if (cache == null)
            {
                range = null;
                return false;
            }
            // A unit riding a vehicle has no range of its own here; the vehicle's range is
            // returned instead.
            if (unit.Vehicle != null) return cache.VehicleRanges.TryGetValue(unit.Vehicle, out range);
            return cache.Ranges.TryGetValue(unit, out range);
        }

        /// <inheritdoc cref="TryGetRange(CharacterInstance, out UnitRange)"/>
        public bool TryGetRange(VehicleInstance vehicle, out UnitRange range)
        {
            RangeCache cache = Cache.Last();
            if (cache == null)
            {
                range = null;
                return false;
            }
            return cache.VehicleRanges.TryGetValue(vehicle, out range);
        }

        /// <summary>
        /// Appends the cached move nodes to the caller's list and leaves it untouched when no range
        /// is cached.
        /// </summary>
        public void FillReachableNodes(CharacterInstance unit, List<Node> nodes)
        {
            if (TryGetRange(unit, out UnitRange range)) nodes.AddRange(range.moveNodes);
        }

        /// <summary>
        /// The caller disposes the returned pool, as the using blocks elsewhere do, to release the
        /// list; nodes stays empty when no range is cached.
        /// </summary>
        public PoolableList<Node> PoolReachableNodes(CharacterInstance unit, out List<Node> nodes)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out nodes);
            FillReachableNodes(unit, nodes);
            return pool;
        }
        #endregion

        #region PUBLIC METHODS ----------------------------------------------------------------------------------------
        /// <summary>
        /// Will check whether we actually need to compute paths and move ranges for every unit.
        /// Note that this also takes care of checking whether the given cache is valid and actually fits the current board state.
        /// </summary>
        internal IEnumerator ComputeCache()
        {
            // NeedRecompute reports through a pooled wrapper because a coroutine cannot return a
            // value; true means the newest entry already matches the board.
            using (PoolableWrapper<bool> result = PoolableWrapper<bool>.Pool())
            {
                yield return NeedRecompute(result);
                if (result.value)
                {
                    Log($"VALID. Cache entries: {Cache.Count}");
                    yield break;
                }
            }

            Log($"RECOMPUTE. Cache entries: {Cache.Count}");
            // By this point NeedRecompute has pushed a fresh entry copied from the previous one,
            // and ComputeAll fills that entry.
            yield return ComputeAll().ForeachTime(Time.deltaTime);
        }

        internal void ClearAllCache()
        {
            // Frees every cached board state and calls UnitRange.FreeComputedPaths, so the next
            // ComputeCache rebuilds from an empty stack.
            Cache.FreeAndClear();
            UnitRange.FreeComputedPaths();
        }

        /// <summary>Intangible units or moving boats for example get this</summary>
        internal bool LockedDirection(CharacterInstance unit) => unit.IsEnemy(_lockedDirectionEnemies);
        #endregion

        #region PRIVATE METHODS ---------------------------------------------------------------------------------------
        #region COMPUTE ALL
        private IEnumerator ComputeAll()
        {
            // Works on the newest entry, the one NeedRecompute has just pushed.
            RangeCache cache = Cache.Last();
            using (PoolableList<CharacterInstance> units = PoolableList<CharacterInstance>.Pool())
            using (PoolableWrapper<int> recomputedCount = PoolableWrapper<int>.Pool())
            {
                units.List.AddRange(_playerTeam.Instances);
                units.List.AddRange(_enemyTeam.Instances);
                recomputedCount.value = 0;
                // Denominator of the logged percentage: every gathered unit plus every vehicle,
                // whether or not enemies are skipped.
                int total = units.List.Count + TacticMap.Vehicles.Count;
                // After a room reveal or removal history entry, every unit and vehicle is
                // recomputed regardless of its stored checksums.
                bool forceRecompute = cache?.checksum != null && (cache.checksum.LogType == TacticMapHistory.ELogType.RoomReveal || cache.checksum.LogType == TacticMapHistory.ELogType.RoomRemoved);

                Stats.Clear();

                // Units run before vehicles, and the tilemap graph's path modifiers are cleared
                // only after both passes.
                yield return ComputeAllUnits(units.List, cache, forceRecompute, recomputedCount);
                yield return ComputeAllVehicles(cache, forceRecompute, recomputedCount);
                ClearAfterComputeAll();

                // Example: 3 recomputed out of 12 logs 25%.
                Log($"recomputed {recomputedCount.value}/{total} ({100f * recomputedCount.value / total})% in {Stats.totalDuration}ms. " +
                    $"{Stats.pathsCount} paths in {Stats.pathDuration}ms, {Stats.attacksCount} attacks in {Stats.attackDuration}ms");
            }
        }

        private IEnumerator ComputeAllUnits(List<CharacterInstance> units, RangeCache cache, bool forceRecompute, PoolableWrapper<int> recomputedCount)
        {
            foreach (CharacterInstance unit in units)
            {
                // Skipped enemies get no range created or updated in this pass.
                if (_ignoreEnemies && unit.IsEnemy())
                {
                    continue;
                }
                // A unit with no entry in the newest state gets a fresh pooled range stored under
                // it before computing.
                if (!cache.Ranges.TryGetValue(unit, out UnitRange range))
                {
                    range = StaticPooler<UnitRange>.Get();
                    cache.Ranges[unit] = range;
                }

                // A fresh flag per unit, written by TryRecomputeMove and read by ComputeUnit.
                using (PoolableWrapper<bool> needRecomputeMoveRange = PoolableWrapper<bool>.Pool())
                {
                    yield return ComputeUnit(unit, range, forceRecompute, recomputedCount, needRecomputeMoveRange);
                }
            }
        }

        private IEnumerator ComputeUnit(CharacterInstance unit, UnitRange range, bool forceRecompute, PoolableWrapper<int> recomputedCount, PoolableWrapper<bool> needRecomputeMoveRange)
        {
            // Move runs first because the attack pass uses the resulting move nodes as its
            // origins.
            yield return TryRecomputeMove(unit, range, forceRecompute, recomputedCount, needRecomputeMoveRange);
            // Players whose sheet is not listed stop after the move range.
            if (!unit.IsEnemy() && !_playersComputeAttack.Contains(unit.Sheet))
            {
                yield break;
            }
            // A recomputed move range always forces an attack recompute, since attacks are
            // evaluated from every move node.
            if (forceRecompute || needRecomputeMoveRange.value || NeedComputeAttack(unit, range))
            {
                // The unit is counted here only if the move step did not already count it, so each
                // unit adds at most one to the total.
                if (!needRecomputeMoveRange.value) recomputedCount.value++;
                range.ResetAttack();
                range.SetupAttack(unit);
                yield return ComputeAttackRange(TacticMap, unit, range);
            }
        }

        private IEnumerator ComputeAllVehicles(RangeCache cache, bool forceRecompute, PoolableWrapper<int> recomputedCount)
        {
            foreach (VehicleInstance vehicle in TacticMap.Vehicles)
            {
                // Vehicles follow the same get-or-create rule as units, keyed by the vehicle.
                if (!cache.VehicleRanges.TryGetValue(vehicle, out UnitRange range))
                {
                    range = StaticPooler<UnitRange>.Get();
                    cache.VehicleRanges[vehicle] = range;
                }
                // Vehicles get only a move range; Compute marks attack as computed without filling
                // any attack data.
                if (forceRecompute || NeedRecomputeMove(vehicle, range))
                {
                    recomputedCount.value++;
                    range.ResetElement();
                    range.SetUp(vehicle);

                    // Inside this scope an empty vehicle is boarded by the hidden dummy so path
                    // creation has an occupant, and the dummy leaves again before the scope
                    // closes.
                    using (BlockVehicleAnimsOverrideScope.Pool(vehicle))
                    {
                        bool occupied = vehicle.Occupied;
                        CharacterInstance occupant = occupied ? vehicle.Occupant : Dummy;
                        if (!occupied) Dummy.EnterImmediate(vehicle);

                        // The graph cache is built for whoever occupies the vehicle, using the
                        // default path factory.
                        using (GraphCacheScope.Pool(_pathFactory, TacticMap, occupant))
                        {
                            yield return Compute(vehicle, range);
                        }


                        if (!occupied) Dummy.ExitImmediate(vehicle);
                    }
                }
            }
        }
        #endregion

        #region COMPUTE MOVE RANGE
        /// <summary>
        /// Not an iterator: the check, the count and the reset happen at the moment of the call,
        /// and null is returned when the move range is still current.
        /// </summary>
        private IEnumerator TryRecomputeMove(CharacterInstance unit, UnitRange range, bool forceRecompute, PoolableWrapper<int> recomputedCount, PoolableWrapper<bool> needRecomputeMoveRange)
        {
            // forceRecompute short-circuits the checksum test, so a forced pass never calls
            // NeedRecomputeMove.
            needRecomputeMoveRange.value = forceRecompute || NeedRecomputeMove(unit, range);
            if (needRecomputeMoveRange.value)
            {
                recomputedCount.value++;
                range.ResetElement();
                range.SetUp(unit);

                return ComputeMoveRange(TacticMap, unit, range);
            }
            return null;
        }

        /// <summary>
        /// Recomputes one unit's move range outside the full pass, first creating an entry tagged
        /// with the latest history entry when the stack is empty.
        /// </summary>
        public IEnumerator ComputeCacheMoveOnly(CharacterInstance unit)
        {
            RangeCache cache = Cache.Last();
            if (Cache.IsNullOrEmpty())
            {
                cache = StaticPooler<RangeCache>.Get();
                cache.checksum = TacticMap.History.Entries.Last();
                Cache.Add(cache);
            }
            if (!cache.Ranges.TryGetValue(unit, out UnitRange range))
            {
                range = StaticPooler<UnitRange>.Get();
                cache.Ranges[unit] = range;
            }
            // The graph is built with the default factory before the check; ComputeMoveRange
            // itself still picks its factory by the unit's side.
            _pathFactory.ComputeGraph(TacticMap, unit);
            // The range compares these inputs with its stored move checksum, the same test
            // NeedRecomputeMove makes.
            if (range.NeedsRecomputeMoveRange(unit.CurrentNode, unit.Adrenaline, unit.CanMove(), unit.MovementPoints, TacticMap))
            {
                range.ResetElement();
                range.SetUp(unit);

                yield return ComputeMoveRange(TacticMap, unit, range).ForeachTime(Time.deltaTime);
            }
        }

        /// <summary>
        /// Attack counterpart of ComputeCacheMoveOnly; it uses whatever move nodes the range
        /// already holds as attack origins.
        /// </summary>
        public IEnumerator ComputeCacheAttackOnly(CharacterInstance unit)
        {
            RangeCache cache = Cache.Last();
            if (Cache.IsNullOrEmpty())
            {
                cache = StaticPooler<RangeCache>.Get();
                cache.checksum = TacticMap.History.Entries.Last();
                Cache.Add(cache);
            }
            if (!cache.Ranges.TryGetValue(unit, out UnitRange range))
            {
                range = StaticPooler<UnitRange>.Get();
                cache.Ranges[unit] = range;
            }
            if (NeedComputeAttack(unit, range))
            {
                range.ResetAttack();
                range.SetupAttack(unit);
                yield return ComputeAttackRange(TacticMap, unit, range).ForeachTime(Time.deltaTime);
            }
        }

        /// <summary>
        /// Computation of a single unit's move range. In short: expand node by node by fetching neighbours and 
        /// computing if there's a valid path between each one
        /// </summary>
        private IEnumerator ComputeMoveRange(TacticMapGraph tacticMap, CharacterInstance unit, UnitRange range, int depth = 0)
        {
            // Marked before the early exit, so units that cannot move, have no node or are dead
            // still get marked and a move checksum, leaving an empty move range.
            range.ComputedMove();
            if (!unit.CanMoveSelf() || unit.CurrentNode == null || !unit.Alive)
            {
                range.SetMoveChecksum(tacticMap);
                yield break;
            }

            // Timing covers exploration and sewers and is stopped in LogMoveRange.
            sw.Reset();
            sw.Start();

            // First, let's set the character's max vertical climb based on abilities/weapon.
            range.maxVerticalClimb = unit.GetCharacteristicValue(_maxVerticalClimb);

            // The unit's own node is added first, so moveNodes holds at least one node once
            // exploration starts.
            range.moveNodes.Add(unit.CurrentNode);
            PathFactory pathFactory = GetPathFactory(unit);
            // nodes collects every tested node, valid or not, for the log ratio; explorationRange
            // receives the final ring bound.
            using (PoolableList<Node>.Pool(out List<Node> nodes))
            using (GraphCacheScope.Pool(pathFactory, tacticMap, unit))
            using (PoolableWrapper<int> explorationRange = PoolableWrapper<int>.Pool())
            {
                // Seeds the origin's elevation, since ComputePathForNode records elevations only
                // for explored nodes.
                range.testedNodesElevation[unit.CurrentNode] = unit.CurrentNode.Elevation();
                yield return Explore(tacticMap, unit, unit.CurrentNode, range, pathFactory, nodes, explorationRange);
                // Only players explore onward from sewer drains, adding those nodes to the same
                // range.
                if (unit.IsPlayer()) yield return SewerDrains(tacticMap, unit, range, nodes, pathFactory);
                range.SetMoveChecksum(tacticMap);
                LogMoveRange(unit, nodes, range, explorationRange.value);
            }
            // If we didn't compute anything (i.e. no nodes at all in move nodes) for the first player unit, try once more
            if (depth == 0 && unit == _playerTeam.Instances.SafeGet(0) && unit.CanMove() && range.moveNodes.Count <= 1)
            {
                // A single retry, with depth stopping further recursion, for the first player unit
                // when it can move but only its own node was found.
                Debug.LogWarning($"{name} Move Range Recompute range for first player unit!!");
                range.ResetElement();
                range.SetUp(unit);
                yield return ComputeMoveRange(tacticMap, unit, range, depth + 1);
            }
        }

        private IEnumerator Explore(TacticMapGraph tacticMap, CharacterInstance unit, Node origin, UnitRange range, PathFactory pathFactory, List<Node> nodes, PoolableWrapper<int> explorationRange)
        {
            // The band from 0 to the movement points is explored in one pass, then single-distance
            // rings follow. Example with 4 points, multiplier 2 and a stop count of 2: bands
            // [0,4], [5,5] and [6,6]; if 5 and 6 add nothing, the loop ends with max at 7, still
            // under maxDist 8.
            int min = 0;
            int max = unit.MovementPoints;
            int maxDist = Mathf.CeilToInt(_mpMultiplier * unit.MovementPoints);
            int consecutiveEmptyExpands = 0;
            while (consecutiveEmptyExpands < _consecutiveEmptyExpandsBeforeStopExploring && max <= maxDist)
            {
                // Growth is measured on moveNodes, so a ring holding only unwalkable nodes counts
                // as empty.
                int validNodes = range.moveNodes.Count;
                yield return Explore(tacticMap, unit, origin, range, pathFactory, nodes, min, max);
                min = max + 1;
                max = min;
                if (range.moveNodes.Count > validNodes) consecutiveEmptyExpands = 0;
                else consecutiveEmptyExpands++;
            }
            // Stores the bound of the next, unexplored ring, one past the last ring tried.
            explorationRange.value = max;
        }

        private IEnumerator Explore(TacticMapGraph tacticMap, CharacterInstance unit, Node origin, UnitRange range, PathFactory pathFactory, List<Node> nodes, int min, int max)
        {
            using (PoolableList<Node>.Pool(out List<Node> exploration))
            {
                // The band includes both ends and is measured from origin, which is the unit's
                // node or a drain's origin.
                tacticMap.FillNodesInRange(origin, new Vector2Int(min, max), false, exploration);
                foreach (Node node in exploration)
                {
                    ComputePathForNode(tacticMap, unit, range, pathFactory, node);
                    // Yields after every node, so a large range is spread over many steps of the
                    // coroutine.
                    yield return null; // Let's not fry the CPU each frame?
                }
                // Tested nodes are merged without duplicates, so sewer explorations that overlap
                // the main one are counted once.
                nodes.AddRangeNotNullNoDuplicate(exploration);
            }
        }

        private void LogMoveRange(CharacterInstance unit, List<Node> nodes, UnitRange range, int maxExploredDistance)
        {
            sw.Stop();

            Stats.pathsCount += nodes.Count;
            Stats.pathDuration += sw.ElapsedMilliseconds;
            // The elapsed time includes the yielded frames; the ratio is valid over tested nodes,
            // so 12 of 48 logs 25% and zero tested nodes logs 0%.
            Log($"Move Range Computing for {unit.name} took {sw.ElapsedMilliseconds}ms. "
                + $"Computed: {nodes.Count} Valid: {range.moveNodes.Count} "
                + $"Ratio: {((nodes.Count == 0 ? 0 : ((float)range.moveNodes.Count / (float)nodes.Count)) * 100)}% "
                + $"Max Dist: {maxExploredDistance}");
        }
        #region PER NODE MOVE RANGE

        private void ComputePathForNode(TacticMapGraph tacticMap, CharacterInstance unit, UnitRange range, PathFactory pathFactory, Node node)
        {
            // Nodes with negative z are ignored entirely: no path is built and nothing is
            // recorded.
            if (node.z < 0) return;
            PathContext path = pathFactory.CreatePath(tacticMap, unit, node);
            bool canWalk = unit.CanWalk(path);
            // Every tested node records walkability, blocked state, elevation and its edges'
            // weights, whether it is reachable or not.
            range.computedValidPaths[node] = canWalk;
            range.testedNodes[node] = node.Blocked;
            range.testedNodesElevation[node] = node.Elevation();
            Dictionary<Edge, UnitRange.SEdge> testedEdgesWeight = range.testedEdgesWeight;
            foreach (Edge edge in node.Edges)
            {
                // Relies on Edge converting to UnitRange.SEdge; a later test of the same edge
                // overwrites the entry.
                testedEdgesWeight[edge] = edge;
            }
            if (!canWalk)
            {
                // An unwalkable path is reset, but for players it is still stored below.
                path.Reset();
            }
            else
            {
                range.moveNodes.Add(node);
                // Momentum marks nodes whose path carries a positive bonus.
                range.momentum[node] = path.Bonus > 0;
                FillValidEdges(range, path);
            }
            // Player paths are kept in computedPaths, walkable or not, until
            // UnitRange.FreeComputedPaths; other sides' paths go straight back to the pool.
            if (unit.IsPlayer()) range.computedPaths[node] = path; // Don't free, it will be used later
            else StaticPooler.Free(path); // Free, we won't need it later
        }

        /// <summary>
        /// Gathers every unblocked edge touching any node on the path, keeping one entry per
        /// from/to pair through a linear scan of the list.
        /// </summary>
        private void FillValidEdges(UnitRange range, PathContext path)
        {
            List<UnitRange.SEdge> validEdges = range.validEdges;
            foreach (Node node in path.path.Nodes)
            {
                foreach (Edge edge in node.AllEdges())
                {
                    if (edge.Blocked) continue;
                    if (TryGetValidEdge(edge, validEdges, out UnitRange.SEdge validEdge, out int index))
                    { // We've got an edge - we need to reset its weight if ours is better
                        // For an existing pair, the stored entry is replaced only when its weight
                        // is below the current edge's weight, so the list keeps the higher weight.
                        if (validEdge.weight < edge.Weight) validEdges[index] = edge;
                    }
                    else
                    {
                        validEdges.Add(edge);
                    }
                }
            }
        }

        /// <summary>
        /// Matches directed pairs, so an edge from A to B does not match one from B to A; on a
        /// miss, index ends equal to count.
        /// </summary>
        private bool TryGetValidEdge(Edge edge, List<UnitRange.SEdge> edges, out UnitRange.SEdge value, out int index)
        {
            int count = edges.Count;
            Node from = edge.From;
            Node to = edge.To;
            for (index = 0; index < count; index++)
            {
                value = edges[index];
                if (from == value.from && to == value.to) return true;
            }

            value = default;
            return false;
        }
        #endregion
        #region SEWERS
        /// <summary>
        /// Explores from every valid drain, but only when at least one drain lies within the unit's
        /// range; results feed the same range and tested list.
        /// </summary>
        private IEnumerator SewerDrains(TacticMapGraph tacticMap, CharacterInstance unit, UnitRange range, List<Node> nodes, PathFactory pathFactory)
        {
            using (_sewerDrains.PoolValidSewersInRange(tacticMap, unit.CurrentNode, range, out List<SewerDrain> drainsInRange))
            using (_sewerDrains.PoolValidSewers(tacticMap, unit.CurrentNode, out List<SewerDrain> validDrains))
            using (PoolableWrapper<int> explorationRange = PoolableWrapper<int>.Pool())
            {
                if (drainsInRange.IsNullOrEmpty()) yield break;
                foreach (SewerDrain drain in validDrains)
                {
                    // Each drain uses the same ring rules as the unit's own exploration, and the
                    // shared ring bound is discarded afterwards.
                    yield return Explore(tacticMap, unit, drain.Origin, range, pathFactory, nodes, explorationRange);
                }
            }
        }
        #endregion
        #endregion

        #region COMPUTE ATTACK RANGE
        private void ClearAfterComputeAll()
        {
            // Runs after units and vehicles; nothing happens when the flow has no tilemap graph.
            if (_flow.TilemapGraph.IsNull()) return;
            _flow.TilemapGraph.Graph.ClearPathModifiers();
        }

        private void Log(string msg) => Debug.Log($"<color=yellow>{name} {msg}</color>", this);

        /// <summary>
        /// Evaluates attacks from the unit's node and from every move node, using only the first
        /// weapon able to fire.
        /// </summary>
        private IEnumerator ComputeAttackRange(TacticMapGraph tacticMap, CharacterInstance unit, UnitRange range)
        {
            range.ComputedAttack();
            // Units that cannot attack, have no node or are dead get an attack checksum and no
            // attack nodes.
            if (!unit.CanAttackSelf() || unit.CurrentNode == null || !unit.Alive)
            {
                range.SetAttackChecksum(tacticMap);
                yield break;
            }
            Node origin = unit.CurrentNode;
            // Path modifiers on the map are cleared before any weapon or attack is built.
            tacticMap.ClearPathModifiers();
            using (PoolableList<WeaponInstance>.Pool(out List<WeaponInstance> weapons))
            {
                // The clear-graph lock is held across every attack created for this unit.
                using (_aiAttackFactory.LockClearGraphScope())
                {
                    sw.Reset();
                    sw.Start();
                    _equipWeapon.FillCanFireWeapons(unit, EWeaponInstanceFilter.EquippedSelf, weapons);
                    if (weapons.IsNullOrEmpty()) yield break;
                    // The origins are the move nodes, with the unit's current node inserted at the
                    // front.
                    using (range.moveNodes.Pool(out List<Node> nodes))
                    {
                        nodes.Insert(0, origin);
                        WeaponInstance weapon = weapons.SafeGet(0);
                        // The chosen weapon, the ability cache and the aoe cache stay in place for
                        // every origin.
                        using (OverrideWeaponScope.Pool(unit, weapon))
                        using (UnitAbilityCache.ComputeCacheScope(unit))
                        using (_aoeComputer.ComputeCache(unit, tacticMap))
                        {
                            foreach (Node node in nodes)
                            {
                                yield return ComputeAttackRange(tacticMap, unit, weapon, node, range);
                            }
                        }
                    }
                    // The checksum and stats are set only after every origin is done.
                    range.SetAttackChecksum(tacticMap);

                    sw.Stop();

                    Stats.attacksCount += range.attackNodes.Count;
                    Stats.attackDuration += sw.ElapsedMilliseconds;
                    Log($"Attack Range Computing for {unit.name} took {sw.ElapsedMilliseconds}ms. Count: {range.attackNodes.Count}");
                }
            }
        }

        /// <summary>
        /// Enemy status takes precedence over bonus move.
        /// </summary>
        private PathFactory GetPathFactory(CharacterInstance unit) =>
            unit.IsEnemy() ? _aiPathFactory :
            unit.IsBonusMove() ? _bonusPathFactory :
            _pathFactory;

        private IEnumerator ComputeAttackRange(TacticMapGraph tacticMap, CharacterInstance unit, WeaponInstance weapon, Node origin, UnitRange range)
        {
            // Weapons with the ubiquitous-range ability contribute no nodes and log a warning.
            if (weapon.HasAbility(_ubiquitousRange))
            {
                Debug.LogWarning($"UnitsRangeCache: {weapon} has ubiquitous range!", this);
                yield break;
            }
            // The unit is simulated standing on origin; the first attack aims at origin itself
            // only to obtain the range context.
            using (SimulateUnitNodeScope.Pool(unit, origin))
            using (AttackContext rangeAttack = _aiAttackFactory.CreateAttack(tacticMap, unit, origin, origin))
            {
                AttackRangeContext rangeContext = rangeAttack.RangeContext;
                List<Node> rangeNodes = rangeContext.Nodes;
                // Every node in range from any origin joins attackNodes without duplicates.
                range.attackNodes.AddRangeNotNullNoDuplicate(rangeNodes);
                List<Node> aoeNodes;
                // Aoe nodes are grouped per origin, and an origin seen before reuses its pooled
                // list.
                if (range.aoeByOrigins.TryGetValue(origin, out PoolableList<Node> pool)) aoeNodes = pool.List;
                else range.aoeByOrigins[origin] = PoolableList<Node>.Pool(out aoeNodes);
                yield return null;
                foreach (Node node in rangeNodes)
                {
                    // One attack per node in range, sharing the range context; each node its area
                    // touches maps back to the attacks that reach it, so targetToAttack answers
                    // which attacks can hit a given node.
                    using (AttackContext attack = _aiAttackFactory.CreateAttack(rangeContext, tacticMap, unit, origin, node))
                    {
                        aoeNodes.AddRangeNotNullNoDuplicate(attack.AoeContext.Nodes);
                        foreach (Node targetNode in attack.AoeContext.Nodes)
                        {
                            if (!range.targetToAttack.TryGetValue(targetNode, out var cache))
                            {
                                range.targetToAttack[targetNode] = cache = PoolableList<UnitRange.SAttack>.Pool();
                            }
                            cache.List.AddNotNullNoDuplicate(attack);
                        }
                        // With a 10-node range and 5 origins this gives at least 55 yields: one
                        // per origin plus one per targeted node.
                        yield return null;
                    }
                }
                // This origin's aoe nodes are merged into the range-wide set.
                range.aoeNodes.AddRangeNotNullNoDuplicate(aoeNodes);
            }
        }
        #endregion

        #region VEHICLES COMPUTE MOVE RANGE
        private IEnumerator Compute(VehicleInstance vehicle, UnitRange range)
        {
            // Marks both move and attack as computed; no attack nodes are ever filled for
            // vehicles.
            range.ComputedMove();
            range.ComputedAttack();

            sw.Reset();
            sw.Start();
            if (!vehicle.CanMove() || vehicle.CurrentNode == null || !vehicle.Alive)
            {
                range.SetMoveChecksum(TacticMap);
                yield break;
            }
            range.moveNodes.Add(vehicle.CurrentNode);
            // The tested list is prefilled with every node from distance 1 to twice the movement
            // points, so the logged ratio is measured against that whole band.
            int maxExploredDistance = 2 * vehicle.Movement.MovementPoints;
            using (PoolableList<Node>.Pool(out List<Node> nodes))
            using (PoolableWrapper<int> explorationRange = PoolableWrapper<int>.Pool())
            {
                TacticMap.FillNodesInRange(vehicle, new Vector2Int(1, maxExploredDistance), false, nodes);
                range.testedNodesElevation[vehicle.CurrentNode] = vehicle.CurrentNode.Elevation();
                yield return Explore(vehicle, range, nodes, explorationRange);
                range.SetMoveChecksum(TacticMap);
                LogMoveRange(vehicle, nodes, range, explorationRange.value);
            }
        }

        private IEnumerator Explore(VehicleInstance vehicle, UnitRange range, List<Node> nodes, PoolableWrapper<int> explorationRange)
        {
            // Starts at distance 1, so the vehicle's own node is never path-tested; it was added
            // to moveNodes directly.
            int min = 1;
            int max = vehicle.MovementPoints;
            int maxDist = Mathf.CeilToInt(_mpMultiplier * vehicle.MovementPoints);
            int consecutiveEmptyExpands = 0;
            while (consecutiveEmptyExpands < _consecutiveEmptyExpandsBeforeStopExploring && max <= maxDist)
            {
                int validNodes = range.moveNodes.Count;
                yield return Explore(vehicle, range, nodes, min, max);
                min = max + 1;
                max = min;
                if (range.moveNodes.Count > validNodes) consecutiveEmptyExpands = 0;
                else consecutiveEmptyExpands++;
            }
            explorationRange.value = max;
        }

        private IEnumerator Explore(VehicleInstance vehicle, UnitRange range, List<Node> nodes, int min, int max)
        {
            using (PoolableList<Node>.Pool(out List<Node> exploration))
            {
                TacticMap.FillNodesInRange(vehicle, new Vector2Int(min, max), false, exploration);
                foreach (Node node in exploration)
                {
                    ComputePathForNode(vehicle, range, node);
                    yield return null;
                }
                nodes.AddRangeNotNullNoDuplicate(exploration);
            }
        }

        private void ComputePathForNode(VehicleInstance vehicle, UnitRange range, Node node)
        {
            // Paths are built with the default factory for the occupant, which is the dummy when
            // the vehicle is empty; unlike units, negative z is not skipped and every path is
            // kept.
            PathContext path = _pathFactory.CreatePath(TacticMap, vehicle.Occupant, node);
            bool canWalk = vehicle.CanWalk(path);
            range.computedValidPaths[node] = canWalk;
            range.testedNodes[node] = node.Blocked;
            range.testedNodesElevation[node] = node.Elevation();
            Dictionary<Edge, UnitRange.SEdge> testedEdgesWeight = range.testedEdgesWeight;
            foreach (Edge edge in node.Edges)
            {
                testedEdgesWeight[edge] = edge;
            }
            if (!canWalk)
            {
                path.Reset();
            }
            else
            {
                range.moveNodes.Add(node);
                range.momentum[node] = path.Bonus > 0;
                FillValidEdges(range, path);
            }
            range.computedPaths[node] = path;
        }

        private void LogMoveRange(VehicleInstance vehicle, List<Node> nodes, UnitRange range, int maxExploredDistance)
        {
            sw.Stop();

            // Feeds the same per-pass stats as unit move ranges.
            Stats.pathsCount += nodes.Count;
            Stats.pathDuration += sw.ElapsedMilliseconds;
            Log($"Move Range Computing for {vehicle.name} took {sw.ElapsedMilliseconds}ms. "
                + $"Computed: {nodes.Count} Valid: {range.moveNodes.Count} "
                + $"Ratio: {((nodes.Count == 0 ? 0 : ((float)range.moveNodes.Count / (float)nodes.Count)) * 100)}% "
                + $"Max Dist: {maxExploredDistance}");
        }
        #endregion

        #region PRIVATE VALIDITY METHODS
        /// <summary>
        /// Will check whether we're currently up to date.
        /// If we aren't we'll clear up our current cache, and start computing a new one.
        /// </summary>
        private IEnumerator NeedRecompute(PoolableWrapper<bool> result)
        {
            // A valid cache leaves the stack untouched.
            yield return IsValid(result);
            if (result.value)
            {
                yield break;
            }
            RangeCache latest = Cache.Last();
            // A new entry tagged with the latest history entry is pushed and filled with copies of
            // the previous entry's ranges, so unchanged units keep their results through the
            // checksum tests.
            RangeCache newest = StaticPooler<RangeCache>.Get();
            newest.checksum = TacticMap.History.Entries.Last();
            Cache.Add(newest);

            if (latest != null) newest.Copy(latest, keepAliveOnly: false);
        }

        /// <summary>
        /// Will check whether the given cache is up to date.
        ///  * If the current tacticmap graph is different that this points means we cleared a level and just changed it
        ///  * If we can't confirm its validity (i.e. variables like enemies stats changed)
        ///  * If the actual state of the cached ranges don't match the current ones on board (i.e. there's a move range computed for a unit that is no longer on board)
        /// </summary>
        private IEnumerator IsValid(PoolableWrapper<bool> result)
        {
            // A different graph means the map itself changed, so all cached states are dropped and
            // tracking restarts with this map.
            if (TacticMap != _latestMap)
            {
                _latestMap = TacticMap;
                ClearAllCache();
                result.value = false;
                yield break;
            }
            // CheckCacheValidity runs only with a non-empty cache and may trim the stack as a side
            // effect.
            if (Cache.IsNullOrEmpty() || !CheckCacheValidity())
            {
                result.value = false;
                yield break;
            }

            // Ok now check if it needs updates for any of these units
            foreach (var pair in Cache.Last().Ranges)
            {
                CharacterInstance unit = pair.Key;
                UnitRange range = pair.Value;

                if (NeedRecomputeMove(unit, range))
                {
                    result.value = false;
                    yield break;
                }
                yield return null;
            }
            foreach (var pair in Cache.Last().VehicleRanges)
            {
                VehicleInstance vehicle = pair.Key;
                UnitRange range = pair.Value;

                if (NeedRecomputeMove(vehicle, range))
                {
                    result.value = false;
                    yield break;
                }
                yield return null;
            }

            result.value = true;
        }

        /// <summary>
        /// Looks, newest first, for an entry tagged with the current last history entry. Example:
        /// four entries with a match at index 1 frees entries 3 and 2, leaving the matched state
        /// last.
        /// </summary>
        private bool CheckCacheValidity()
        {
            TacticMapHistory.LogEntry checksum = TacticMap.History.Entries.Last();
            bool foundMatch = false;
            int len = Cache.Count - 1;
            int index = -1;
            for (int i = len; i >= 0; i--)
            {
                if (Cache[i].checksum == checksum)
                {
                    foundMatch = true;
                    index = i;
                    break;
                }
            }
            if (foundMatch)
            {
                // Free up the rest of the cache list in this case (essentially reverting to an old state)
                for (int i = len; i > index; i--)
                {
                    StaticPooler<RangeCache>.Free(Cache[i]);
                    Cache.RemoveAt(i);
                }
            }
            else if (!TacticMap.History.Entries.IsNullOrEmpty() && !TacticMap.IsLatestActionCancellable())
            {
                // The board state is out of sync with the cache (trigger, room reveal),
                // delete all cache aside from the latest entry
                while (Cache.Count > 1)
                {
                    // With no match and a latest action that cannot be cancelled, older states are
                    // freed from the front until only the newest remains; the false result then
                    // makes NeedRecompute push a new entry copied from it.
                    StaticPooler<RangeCache>.Free(Cache[0]);
                    Cache.RemoveAt(0);
                }
            }
            return foundMatch;
        }

        /// <summary>
        /// Namely, this will check whether a recompute of move is necessary for a player unit, as this may have changed cache-wise
        /// </summary>
        private bool NeedRecomputeMove(CharacterInstance unit, UnitRange range)
        {
            PathFactory pathFactory = GetPathFactory(unit);

            // Adrenaline is part of the move check for characters.
            return range.NeedsRecomputeMoveRange(unit.CurrentNode, unit.Adrenaline, unit.CanMove(), unit.MovementPoints, TacticMap);
        }

        /// <summary>
        /// Attack is stale when the node, ability to attack, attack points or map differ from what
        /// the range's attack checksum holds.
        /// </summary>
        private bool NeedComputeAttack(CharacterInstance unit, UnitRange range) => range.NeedsRecomputeAttackRange(unit.CurrentNode, unit.CanAttack(), unit.AttackPoints, TacticMap);

        /// <summary>
        /// Namely, this will check whether a recompute of move is necessary for a player unit, as this may have changed cache-wise
        /// </summary>
        private bool NeedRecomputeMove(VehicleInstance vehicle, UnitRange range)
        {
            // A null vehicle or range means there is nothing to recompute.
            if (vehicle.IsNull() || range == null) return false;
            using (BlockVehicleAnimsOverrideScope.Pool(vehicle))
            {
                bool occupied = vehicle.Occupied;
                // An empty vehicle is boarded by the dummy for the check, matching how
                // ComputeAllVehicles computes it, and left again afterwards; adrenaline is passed
                // as 0.
                if (occupied) _ = vehicle.Occupant;
                else
                {
                    _ = Dummy;
                    Dummy.EnterImmediate(vehicle);
                }
                bool value = range.NeedsRecomputeMoveRange(vehicle.CurrentNode, 0, vehicle.CanMove(), vehicle.MovementPoints, TacticMap);
                if (!occupied) Dummy.ExitImmediate(vehicle);
                return value;
            }
        }
        #endregion
        #endregion
    }
}
