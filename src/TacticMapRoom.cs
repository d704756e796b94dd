/*
 * Manages one tactic-map room: it loads and instantiates the room prefab, tracks the units,
 * vehicles, prisoners, miners, boss and targets placed in it, drives its reveal animation, and
 * decides from the room's objective when it is complete. PrepareRoomInstance must run, or Reveal
 * must run it, before any method that reads RoomInstance. PrepareNeighbourRooms loads each
 * neighbouring room the mission still allows as a temporary preview. It keeps only the frontier
 * and node lists in NextRoomContext, then destroys the preview. FillFrontiers and
 * FillNextRoomNodes later read those lists. Clear drops the instance and every per-room
 * collection, so the room can be prepared again.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Inputs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Holds the room's serialized links: its handle, next room, the flow manager, both parties and
    /// a debug input. It also builds its per-room caches lazily, and they stay filled until Clear
    /// empties them.
    /// </summary>
    [AddComponentMenu("ValleLia/TacticMap/TacticMapRoom")]
    public class TacticMapRoom : MonoBehaviour
    {
        [SerializeField]
        [Header("Room")]
        RoomHandle _roomHandle;
        [SerializeField]
        TacticMapRoom _nextRoom;
        [SerializeField]
        EDirection _nextRoomDirection;
        [SerializeField]
        TacticMapFlowManager _flow;
        [SerializeField]
        CharacterParty _playerParty;
        [SerializeField]
        CharacterParty _enemyParty;
        /// <summary>
        /// A debug input. When it fires while an instance exists, Update sets _debugComplete, and
        /// IsComplete then returns true whatever the objective.
        /// </summary>
        [SerializeField]
        InputActionValueRef _completeRoomAction;
        /// <summary>
        /// The live instance spawned from _roomHandle.LoadedPrefab. It is null until
        /// PrepareRoomInstance succeeds and again after Clear.
        /// </summary>
        [SerializeField]
        Room _roomInstance;
        List<CharacterInstance> _roomTargets;
        List<CharacterInstance> _roomCharacters;
        List<VehicleInstance> _roomVehicles;
        List<PrisonerInstance> _roomPrisoners;
        List<MinerInstance> _roomMiners;
        /// <summary>
        /// Maps each exit square to its exit data. The data's direction is either a specific side
        /// or EDirection.None for an exit that serves any side.
        /// </summary>
        Dictionary<Node, ExitZoneNode> _exitZoneNodes;
        BossInstance _roomBoss;

        /// <summary>
        /// Set only from the debug input, and reset by ResetRoom when a new instance is prepared.
        /// </summary>
        bool _debugComplete;
        /// <summary>
        /// Directions already unlocked, which may hold duplicates. ExitZoneComplete and
        /// TryGetTurnsCountBeforeAutomaticReveal skip them.
        /// </summary>
        List<EDirection> _unlockedDirections;
        List<Node> _nodes;
        /// <summary>
        /// A per-direction cache of frontier data. PrepareNeighbourRooms fills it, and
        /// FillFrontiers and FillNextRoomNodes read it.
        /// </summary>
        Dictionary<EDirection, SNextRoomContext> _nextRoomContext;

        /// <summary>
        /// One static timer shared by every room. PrepareRoomInstance and PrepareNeighbourRooms
        /// each restart it, so it only times the most recent call.
        /// </summary>
        static Stopwatch _sw;

        internal TacticMapRoom NextRoom => _nextRoom;
        /// <summary>
        /// Each of these accessors creates its collection with a fixed starting capacity on first
        /// access and then keeps returning the same instance. Callers therefore never see null,
        /// even before anything has been added.
        /// </summary>
        List<CharacterInstance> RoomTargets => _roomTargets = _roomTargets == null ? new List<CharacterInstance>(5) : _roomTargets;
        List<CharacterInstance> RoomCharacters => _roomCharacters = _roomCharacters == null ? new List<CharacterInstance>(10) : _roomCharacters;
        List<VehicleInstance> RoomVehicles => _roomVehicles = _roomVehicles == null ? new List<VehicleInstance>(10) : _roomVehicles;
        List<PrisonerInstance> RoomPrisoners => _roomPrisoners = _roomPrisoners == null ? new List<PrisonerInstance>(10) : _roomPrisoners;
        List<MinerInstance> RoomMiners => _roomMiners = _roomMiners == null ? new List<MinerInstance>(10) : _roomMiners;
        Dictionary<Node, ExitZoneNode> ExitZoneNodes => _exitZoneNodes = _exitZoneNodes == null ? new Dictionary<Node, ExitZoneNode>(10) : _exitZoneNodes;
        List<EDirection> UnlockedDirections => _unlockedDirections = _unlockedDirections == null ? new List<EDirection>(3) : _unlockedDirections;
        List<Node> Nodes => _nodes = _nodes == null ? new List<Node>(300) : _nodes;
        Dictionary<EDirection, SNextRoomContext> NextRoomContext => _nextRoomContext ?? (_nextRoomContext = new Dictionary<EDirection, SNextRoomContext>());
        /// <summary>
        /// While this or IsPlayingReveal is true, Update calls Prop.TriggerCallback every frame.
        /// </summary>
        bool IsPreparingInstance { get; set; }
        bool IsPlayingReveal { get; set; }

        public string Id => _roomHandle.Id;
        public RoomHandle Handle => _roomHandle;
        internal string PoolId { get; private set; }
        internal Room RoomInstance => _roomInstance;
        internal EDirection NextRoomDirection => _nextRoomDirection;
        internal Vector3Int BoundsOffset { get; private set; }
        /// <summary>
        /// The room's offset in navigation-graph coordinates. SetupNextRoomCache adds a neighbour's
        /// relative offset to it, and Clear does not reset it.
        /// </summary>
        internal Vector2Int GraphOffset { get; set; }
        public bool Visible => _roomInstance.Visible;
        public System.Collections.Generic.IReadOnlyList<RoomTilemap> Tilemaps => RoomInstance.AllTilemaps;

        /// <summary>
        /// Set through LockShowBossScope and read by TryShowBoss. Because it is static, one scope
        /// affects every room.
        /// </summary>
        static bool LockShowBoss { get; set; }
        /// <summary>
        /// Set through ForceInstantRevealScope. While it is true, Reveal forces both
        /// dontDropTilemaps and instant to true.
        /// </summary>
        public static bool ForceInstantReveal { get; private set; }

        void Update()
        {
            // Only checked while a room instance exists, so the debug input does nothing between
            // Clear and the next prepare.
            if (_roomInstance != null && _completeRoomAction.SafeIsTriggerred())
            {
                _debugComplete = true;
            }

            if (IsPlayingReveal || IsPreparingInstance)
            {
                Prop.TriggerCallback();
            }
        }

        void OnDestroy()
        {
            _roomHandle.Clear();
        }

        /// <summary>
        /// Prepare has no yield, so SetRoomId runs as soon as it is called, not when the returned
        /// enumerator is first stepped. The id is set with a null pool id, the default direction
        /// and no next room.
        /// </summary>
        public System.Collections.IEnumerator Prepare(string id)
        {
            SetRoomId(id, null, default);

            return PrepareRoomInstance();
        }

        /// <summary>
        /// Shows every registered entity, makes the room fully opaque and, by default, turns its
        /// tilemap shadows back on.
        /// </summary>
        public void Show(bool enableShadows = true)
        {
            ShowEntities();
            RoomInstance.SetAlpha(1);
            SetShadows(enableShadows);
        }

        /// <summary>
        /// Disposing any value returned here sets the flag back to false. Nested scopes therefore
        /// don't stack: the first Dispose unlocks the boss for all rooms.
        /// </summary>
        public static IDisposable LockShowBossScope()
        {
            LockShowBoss = true;
            return default(SLockShowBoss);
        }

        /// <summary>
        /// Works like LockShowBossScope. The flag stays set until the returned value is disposed,
        /// and disposing any one scope clears it.
        /// </summary>
        public static IDisposable ForceInstantRevealScope()
        {
            ForceInstantReveal = true;
            return default(SForceInstantReveal);
        }

        /// <summary>
        /// Toggles every OrthographicTilemapShadow under this object, inactive ones included,
        /// through a pooled list that the using block hands back.
        /// </summary>
        public void SetShadows(bool toggle)
        {
            using (this.PoolComponentsInChildren<Rendering.OrthographicTilemapShadow>(true, out var list))
            {
                foreach (var item in list)
                {
                    item.enabled = toggle;
                }
            }
        }

        public void Hide()
        {
            RoomInstance.SetAlpha(0);
            SetShadows(false);
        }

        public void HideUnits()
        {
            foreach (var item in RoomCharacters)
            {
                item.Hide();
            }
        }

        /// <summary>
        /// Starts the reveal's character animation first and yields one frame so it is running
        /// before the characters are shown. It then waits for that animation to finish.
        /// </summary>
        public System.Collections.IEnumerator RevealUnits()
        {
            var reveal = CoroutineHelper.StartCoroutine(RoomInstance.RoomReveal.RevealCharacters());
            yield return null;

            foreach (var item in RoomCharacters)
            {
                item.Show();
            }

            yield return reveal;
        }

        /// <summary>
        /// Uses the same ordering as RevealUnits but for vehicles. The boss is also shown here
        /// unless LockShowBoss is set.
        /// </summary>
        public System.Collections.IEnumerator RevealVehicles()
        {
            var reveal = CoroutineHelper.StartCoroutine(RoomInstance.RoomReveal.RevealVehicles());
            yield return null;

            TryShowBoss();
            foreach (var item in RoomVehicles)
            {
                item.Show();
            }

            yield return reveal;
        }

        public void UpdateAllTilemaps()
        {
            foreach (var item in RoomInstance.AllTilemaps)
            {
                item.CallOnChange();
            }
        }

        public override string ToString()
        {
            return name + " | " + Id;
        }

        static Stopwatch StopWatch => _sw ?? (_sw = new Stopwatch());

        /// <summary>
        /// Restarts the shared timer, marks the room as preparing and resets its position and debug
        /// flag. It then loads the handle and instantiates the prefab under this transform. Shadows
        /// are turned off right after instantiation, so a freshly spawned room stays without
        /// shadows until Show or Reveal enables them.
        /// </summary>
        internal System.Collections.IEnumerator PrepareRoomInstance()
        {
            StopWatch.Stop();
            StopWatch.Reset();
            StopWatch.Start();

            IsPreparingInstance = true;

            Debug.Log("<color=yellow>" + name + "</color> prepare room instance", this);
            ResetRoom();

            // Waits one frame after resetting, before the prefab load begins.
            yield return null;

            yield return _roomHandle.Load();

            // A failed instantiation is logged and the coroutine carries on. The IsNotNull check
            // below keeps RefreshTilemaps from running without an instance.
            try
            {
                _roomInstance = this.InstantiateAsPrefab(_roomHandle.LoadedPrefab, transform);
                Prop.TriggerCallback();
            }
            catch (Exception e)
            {
                Debug.LogError($"Couldn't instantiate {_roomHandle.Id}! Exception: {e}", this);
            }

            SetShadows(false);

            yield return null;

            if (_roomInstance.IsNotNull())
            {
                yield return _roomInstance.RefreshTilemaps();

                Prop.TriggerCallback();
            }

            StopWatch.Stop();

            Debug.Log($"<color=yellow>{name}</color> ready, took <color=red>{StopWatch.ElapsedMilliseconds}</color> ms", this);

            IsPreparingInstance = false;
        }

        /// <summary>
        /// Stops at once when the map, its tilemap graph or its mission is missing. Otherwise it
        /// walks every direction. Directions the mission still lists as transitions for this room's
        /// node get a neighbour preview, and all others get a frontier computed from this room's
        /// own nodes. If this room has no entry in RoomsContext.Entries, the transition list stays
        /// empty, so every direction takes the no-neighbour path.
        /// </summary>
        internal System.Collections.IEnumerator PrepareNeighbourRooms(TacticMapGraph tacticMap)
        {
            if (tacticMap == null || tacticMap.TilemapGraph.IsNull() || tacticMap.TilemapGraph.Mission.IsNull())
            {
                yield break;
            }

            StopWatch.Stop();
            StopWatch.Reset();
            StopWatch.Start();

            var grid = tacticMap.Grid;
            var tilemapGraph = tacticMap.TilemapGraph;
            var mission = tilemapGraph.Mission;
            // Both lists are pooled and handed back when their using blocks end, including when
            // the coroutine stops early.
            using (TilemapGraphComputer.AllDirections.Pool(out var directions))
            {
                using (PoolableList<EDirection>.Pool(out var missionTransitionDirections))
                {
                    if (tilemapGraph.RoomsContext.Entries.TryGetValue(this, out var node))
                    {
                        mission.FillRemainingTransitionDirections(node, missionTransitionDirections);
                    }

                    foreach (var item in directions)
                    {
                        if (missionTransitionDirections.Contains(item))
                        {
                            yield return PrepareNeighbourInDirection(tacticMap, grid, item);
                        }
                        else
                        {
                            ComputeFrontierNoNeighbour(item);
                        }
                    }
                }
            }

            StopWatch.Stop();

            Debug.Log($"<color=yellow>{name}</color> Prepare Neighbours took <color=red>{StopWatch.ElapsedMilliseconds}</color> ms", this);
        }

        /// <summary>
        /// Skips work when this direction already has a cached, non-empty next-room frontier. It
        /// also skips when the mission returns no id, or returns a transition whose direction
        /// differs from the one asked. For example, asking for North and getting East back leaves
        /// North without a neighbour preview.
        /// </summary>
        System.Collections.IEnumerator PrepareNeighbourInDirection(TacticMapGraph tacticMap, Grid grid, EDirection direction)
        {
            var instance = tacticMap.TilemapGraph.Mission;

            if (NextRoomContext.TryGetValue(direction, out var value) && !value.nextRoomFrontier.IsNullOrEmpty())
            {
                yield break;
            }

            string nextId = instance.NextRoomId(Id, PoolId, direction, out var nextDirection, out string nextPoolId);

            if (nextId.IsNullOrEmpty() || nextDirection != direction)
            {
                yield break;
            }

            yield return SpawnAndSetupRoom(tacticMap, grid, direction, nextId);
        }

        /// <summary>
        /// Loads the neighbour prefab, spawns and places a copy, and computes its frontier cache,
        /// which is stored under the direction. It then destroys the spawned copy, so only the node
        /// lists outlive this coroutine. If the prefab can't be loaded, the error is logged and
        /// nothing is cached for that direction.
        /// </summary>
        System.Collections.IEnumerator SpawnAndSetupRoom(TacticMapGraph tacticMap, Grid grid, EDirection direction, string nextRoomId)
        {
            using (var wRoom = PoolableWrapper<Room>.Pool())
            {
                using (var nextRoomValue = PoolableWrapper<Room>.Pool())
                {
                    using (var cacheWrapper = PoolableWrapper<SNextRoomContext>.Pool())
                    {
                        yield return tacticMap.TilemapGraph.GetRoomPrefabAsync(nextRoomId, wRoom);

                        if (wRoom.value.IsNull())
                        {
                            Debug.LogError($"Can't load the {nextRoomId} to preview next room", this);
                            yield break;
                        }

                        yield return SpawnAndPlace(tacticMap, grid, direction, wRoom.value, nextRoomValue);

                        var nextRoom = nextRoomValue.value;

                        yield return SetupNextRoomCache(tacticMap, grid, direction, nextRoom, cacheWrapper);
                        NextRoomContext[direction] = cacheWrapper.value;

                        nextRoom.gameObject.SafeDestroy();
                    }
                }
            }
        }

        /// <summary>
        /// The copy is spawned under the grid and deactivated. After one frame it is moved to the
        /// position TacticMapFactory.PlaceNeighbour computes from this room's instance, position
        /// and direction.
        /// </summary>
        System.Collections.IEnumerator SpawnAndPlace(TacticMapGraph tacticMap, Grid grid, EDirection direction, Room nextRoomPrefab, PoolableWrapper<Room> nextRoomInstance)
        {
            var nextRoom = Instantiate(nextRoomPrefab, grid.transform);
            nextRoom.SafeSetGameobjectActive(false);

            var roomInstance = RoomInstance;

            yield return CoroutineHelper.Null;

            var position = roomInstance.transform.position;
            var nextPosition = TacticMapFactory.PlaceNeighbour(tacticMap, position, roomInstance, nextRoom, direction);
            nextRoom.transform.position = nextPosition;
            nextRoomInstance.value = nextRoom;
        }

        /// <summary>
        /// The neighbour's graph origin is this room's GraphOffset plus its offset relative to this
        /// room. For example, with GraphOffset (10, 0) and a relative offset of (0, 12), its
        /// Dijkstra graph starts at (10, 12). FillFrontier then compares the map's navigation graph
        /// with the neighbour's graph to fill both frontier lists.
        /// </summary>
        System.Collections.IEnumerator SetupNextRoomCache(TacticMapGraph tacticMap, Grid grid, EDirection direction, Room nextRoom, PoolableWrapper<SNextRoomContext> cache)
        {
            var roomInstance = RoomInstance;
            var graphOffset = tacticMap.GetDijkstraGraphOffset(roomInstance, nextRoom, direction);

            var frontierStart = GraphOffset + graphOffset;
            var computation = TacticMapFactory.GetDijkstraAsync(nextRoom, frontierStart);
            yield return computation;
            var dijkstraGraph = computation.computedGraph;

            var frontier = new List<Node>(20);
            var nextRoomFrontier = new List<Node>(20);
            TilemapGraphComputer.FillFrontier(tacticMap.NavigationGraph, dijkstraGraph, frontier, nextRoomFrontier);
            cache.value.frontier = frontier;
            cache.value.nextRoomFrontier = nextRoomFrontier;
            // Copied into a new list, so the node set stays available after the preview room is
            // destroyed.
            cache.value.nextRoomNodes = new List<Node>(dijkstraGraph.Nodes);
        }

        /// <summary>
        /// Runs only once per direction: an existing entry that already has a frontier returns
        /// immediately. Otherwise the frontier is filled from this room's Nodes for that direction
        /// and stored with no next-room lists. Because SNextRoomContext is a struct, the value read
        /// by TryGetValue is a copy, so the entry must be written back into the dictionary to take
        /// effect.
        /// </summary>
        void ComputeFrontierNoNeighbour(EDirection direction)
        {
            List<Node> frontier;

            if (NextRoomContext.TryGetValue(direction, out var value))
            {
                if (value.frontier == null)
                {
                    value.frontier = frontier = new List<Node>(100);
                }
                else
                {
                    return;
                }
            }
            else
            {
                frontier = new List<Node>(100);
            }

            TilemapGraphComputer.FillFrontier(Nodes, direction, frontier);
            value = new SNextRoomContext()
            {
                frontier = frontier,
                nextRoomFrontier = null,
                nextRoomNodes = null
            };

            NextRoomContext[direction] = value;
        }

        /// <summary>
        /// Collects the characters, vehicles, prisoners and miners into one pooled list and resets
        /// all their positions together. The boss and targets are not included.
        /// </summary>
        void SetEntitiesPositions()
        {
            using (PoolableList<IEntity>.Pool(out var list))
            {
                list.AddRange(RoomCharacters);
                list.AddRange(RoomVehicles);
                list.AddRange(RoomPrisoners);
                list.AddRange(RoomMiners);
                list.ResetPosition();
            }
        }

        /// <summary>
        /// Prepares the instance first if there is none. Tilemaps drop in only when
        /// dontDropTilemaps is false and either restore is set or a direction is given. For
        /// example, direction None with restore false gives no drop, so shadows come on before the
        /// animation rather than after it. Entities are shown one frame after the room's reveal
        /// starts. Once it ends, characters get their reveal, and the target feedback is played
        /// last.
        /// </summary>
        internal System.Collections.IEnumerator Reveal(EDirection direction, bool restore, Rentetor.Tools.Localization.LocalizedStringHandler feedback, bool dontDropTilemaps = false, bool instant = false)
        {
            if (ForceInstantReveal)
            {
                dontDropTilemaps = true;
                instant = true;
            }

            IsPlayingReveal = true;
            if (_roomInstance.IsNull())
            {
                yield return PrepareRoomInstance();
            }

            bool dropTilemaps = !dontDropTilemaps && (restore || direction != EDirection.None);
            if (!dropTilemaps)
            {
                SetShadows(true);
            }

            SetEntitiesPositions();
            var reveal = CoroutineHelper.StartCoroutine(RoomInstance.Reveal(direction, dropTilemaps, instant));
            yield return null;
            ShowEntities();

            yield return reveal;

            if (dropTilemaps)
            {
                SetShadows(true);
            }

            RoomCharacters.ForEach(c => c.Reveal());
            RoomPrisoners.ForEach(h => h.Show());
            RoomMiners.ForEach(h => h.Show());

            yield return CharacterFeedback.Feedback(feedback, RoomTargets);

            IsPlayingReveal = false;
        }

        /// <summary>
        /// Runs NewTurn on each character one after another, waiting for each to finish before
        /// starting the next.
        /// </summary>
        internal System.Collections.IEnumerator InitUnits()
        {
            foreach (var item in RoomCharacters)
            {
                yield return item.NewTurn();
            }
        }

        /// <summary>
        /// The debug flag overrides the objective check.
        /// </summary>
        internal bool IsComplete()
        {
            if (_debugComplete)
            {
                return true;
            }

            return CheckComplete();
        }

        /// <summary>
        /// Changing the id also clears the next-room link. Only the direction is kept, set to the
        /// given value.
        /// </summary>
        internal void SetRoomId(string id, string poolId, EDirection direction)
        {
            _roomHandle.SetId(id);
            PoolId = poolId;
            _nextRoom = null;
            _nextRoomDirection = direction;
        }

        internal void SetNextRoom(TacticMapRoom room, EDirection direction)
        {
            _nextRoom = room;
            _nextRoomDirection = direction;
        }

        internal void SetBoundsOffset(Vector3Int offset)
        {
            BoundsOffset = offset;
        }

        /// <summary>
        /// The instance's bounds, shifted by the offset given through SetBoundsOffset.
        /// </summary>
        internal BoundsInt GetBounds()
        {
            return RoomInstance.GetBounds().Offset(BoundsOffset);
        }

        /// <summary>
        /// Does nothing if no instance exists. Otherwise it releases the handle, destroys the
        /// instance and empties every per-room collection and cached context. GraphOffset, PoolId
        /// and the next-room link are left as they are.
        /// </summary>
        internal void Clear()
        {
            if (_roomInstance == null)
            {
                return;
            }

            _roomHandle.Clear();
            Destroy(_roomInstance.gameObject);
            _roomInstance = null;
            RoomTargets.Clear();
            RoomCharacters.Clear();
            RoomVehicles.Clear();
            RoomPrisoners.Clear();
            RoomMiners.Clear();
            ExitZoneNodes.Clear();
            UnlockedDirections.Clear();
            BoundsOffset = default;
            _roomBoss = default;
            Nodes.Clear();
            NextRoomContext.Clear();
        }

        /// <summary>
        /// Duplicates are allowed, and CancelUnlock removes only one occurrence. Unlocking North
        /// twice and cancelling once leaves North unlocked.
        /// </summary>
        internal void UnlockNextRoom(EDirection direction)
        {
            UnlockedDirections.Add(direction);
        }

        internal void CancelUnlock(EDirection direction)
        {
            UnlockedDirections.Remove(direction);
        }

        /// <summary>
        /// Does nothing for a direction with no cached entry. Otherwise it appends the cached lists
        /// only into the targets the caller passes, without adding duplicates.
        /// </summary>
        internal void FillFrontiers(EDirection direction, List<Node> frontier = null, List<Node> nextFrontier = null)
        {
            if (!NextRoomContext.TryGetValue(direction, out var value))
            {
                return;
            }

            if (frontier != null)
            {
                frontier.AddRangeNotNullNoDuplicate(value.frontier);
            }

            if (nextFrontier != null)
            {
                nextFrontier.AddRangeNotNullNoDuplicate(value.nextRoomFrontier);
            }
        }

        internal void FillNextRoomNodes(EDirection direction, List<Node> nextRoomNodes)
        {
            if (!NextRoomContext.TryGetValue(direction, out var value))
            {
                return;
            }

            nextRoomNodes.AddRangeNotNullNoDuplicate(value.nextRoomNodes);
        }

        internal void SetNodes(List<Node> nodes)
        {
            Nodes.AddRangeNotNullNoDuplicate(nodes);
        }

        internal void FillNodes(List<Node> toFill)
        {
            toFill.AddRangeNotNullNoDuplicate(Nodes);
        }

        /// <summary>
        /// The returned PoolableList is meant to be disposed by the caller, as the using blocks
        /// elsewhere here do.
        /// </summary>
        internal PoolableList<Node> PoolNodes(out List<Node> nodes)
        {
            return Nodes.Pool(out nodes);
        }

        internal bool Contains(Node node)
        {
            return Nodes.Contains(node);
        }

        /// <summary>
        /// Registers the enemy exactly as AddCharacter does.
        /// </summary>
        internal void AddEnemyInstance(CharacterInstance agent, EnemySpawn spawnType)
        {
            AddCharacter(agent);
        }

        internal void AddTarget(CharacterInstance agent)
        {
            RoomTargets.Add(agent);
        }

        internal void FillTargets(List<CharacterInstance> targets)
        {
            targets.AddRange(RoomTargets);
        }

        /// <summary>
        /// Registers the unit with the room reveal and hides it until a reveal shows it. It also
        /// tags the unit with this room's pool id.
        /// </summary>
        internal void AddCharacter(CharacterInstance agent)
        {
            RoomInstance.RoomReveal.AddCharacter(agent.gameObject);
            agent.Hide();
            RoomCharacters.Add(agent);
            agent.SetRoomPoolId(PoolId);
        }

        internal void AddVehicle(VehicleInstance vehicle)
        {
            RoomInstance.RoomReveal.AddVehicle(vehicle.gameObject);
            vehicle.Hide();
            RoomVehicles.Add(vehicle);
        }

        /// <summary>
        /// Prisoners and miners are registered with the reveal as characters. Vehicles and the boss
        /// use their own reveal entries.
        /// </summary>
        internal void AddPrisoner(PrisonerInstance prisoner)
        {
            RoomInstance.RoomReveal.AddCharacter(prisoner.gameObject);
            RoomPrisoners.Add(prisoner);
            prisoner.Hide();
        }

        internal void AddMiner(MinerInstance miner)
        {
            RoomInstance.RoomReveal.AddCharacter(miner.gameObject);
            RoomMiners.Add(miner);
            miner.Hide();
        }

        /// <summary>
        /// A room holds one boss, and a later call replaces the earlier one. The boss stays hidden
        /// until TryShowBoss runs without LockShowBoss set.
        /// </summary>
        internal void SetBoss(BossInstance boss)
        {
            RoomInstance.RoomReveal.SetBoss(boss.gameObject);
            boss.Hide();
            _roomBoss = boss;
        }

        internal void AddExitZoneNode(Node node, ExitZoneNode exitZoneNode)
        {
            ExitZoneNodes[node] = exitZoneNode;
        }

        /// <summary>
        /// With EDirection.None, every exit square is added. Otherwise it adds exits matching the
        /// direction, plus exits whose own direction is None unless strict is set. With exits {A:
        /// North, B: None, C: East} and direction North, the result is A and B, or only A when
        /// strict.
        /// </summary>
        internal void FillExitZoneNodes(List<Node> nodes, EDirection direction, bool strict = false)
        {
            if (direction == EDirection.None)
            {
                nodes.AddRange(ExitZoneNodes.Keys);
                return;
            }

            foreach (var node in ExitZoneNodes)
            {
                if (node.Value.direction == direction || (node.Value.direction == EDirection.None && !strict))
                {
                    nodes.Add(node.Key);
                }
            }
        }

        /// <summary>
        /// Scans the entries, comparing keys with ==, and reports the matching exit's direction.
        /// When no exit matches, it returns false and EDirection.None.
        /// </summary>
        internal bool HasExitNode(Node node, out EDirection direction)
        {
            foreach (var item in ExitZoneNodes)
            {
                if (item.Key == node)
                {
                    direction = item.Value.direction;
                    return true;
                }
            }

            direction = EDirection.None;
            return false;
        }

        /// <summary>
        /// Exact match only, so passing EDirection.None asks whether any exit serves every side.
        /// </summary>
        internal bool HasExitZone(EDirection direction)
        {
            foreach (var item in ExitZoneNodes.Values)
            {
                if (item.direction == direction)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// EDirection.None removes all exits. Any other direction removes the same set
        /// FillExitZoneNodes would return, so a non-strict call also drops the exits whose
        /// direction is None.
        /// </summary>
        internal void ClearExitZones(EDirection direction, bool strict = false)
        {
            if (direction == EDirection.None)
            {
                ExitZoneNodes.Clear();
                return;
            }

            using (var pool = PoolableList<Node>.Pool())
            {
                FillExitZoneNodes(pool.List, direction, strict);

                foreach (var node in pool.List)
                {
                    ExitZoneNodes.Remove(node);
                }
            }
        }

        /// <summary>
        /// Try to get the RoomRevealScene for the direction and get an approximation of the number of turn until an automatic reveal.
        /// </summary>
        internal bool TryGetTurnsCountBeforeAutomaticReveal(EDirection direction, out int turnsBeforeReveal)
        {
            // Returns false with -1 for EDirection.None or an already-unlocked direction, without
            // asking the room instance.
            turnsBeforeReveal = -1;
            if (direction == EDirection.None || UnlockedDirections.Contains(direction))
            {
                return false;
            }

            return RoomInstance.TryGetTurnsCountBeforeAutomaticReveal(direction, out turnsBeforeReveal);
        }

        /// <summary>
        /// Moves the room back to the origin and clears the debug flag before a new instance is
        /// built.
        /// </summary>
        void ResetRoom()
        {
            transform.position = default;
            _debugComplete = false;
        }

        void ShowEntities()
        {
            RoomCharacters.ForEach(c => c.Reveal());
            RoomVehicles.ForEach(v => v.Show());
            RoomPrisoners.ForEach(h => h.Show());
            RoomMiners.ForEach(h => h.Show());
            TryShowBoss();
        }

        /// <summary>
        /// Skipped while a LockShowBoss scope is open or when no boss is set.
        /// </summary>
        void TryShowBoss()
        {
            if (LockShowBoss || _roomBoss.IsNull())
            {
                return;
            }

            _roomBoss?.Show();
        }

        /// <summary>
        /// Decides completion from the room instance's objective. NormalCombat needs every unit in
        /// the enemy party dead, and ExterminateTarget needs every registered target dead. In both
        /// cases an empty list counts as complete. Exit objectives and BufferStone use their own
        /// helpers, and any other objective never completes except through the debug input.
        /// </summary>
        bool CheckComplete()
        {
            var objective = RoomInstance.Objective;

            switch (objective)
            {
                case ERoomOjective.NormalCombat:
                    foreach (var item in _enemyParty.Instances)
                    {
                        if (item.Alive)
                        {
                            return false;
                        }
                    }

                    return true;
                case ERoomOjective.PlayerExit:
                case ERoomOjective.MoveToExitSquare:
                    return ExitZoneComplete(RoomInstance.Objective);
                case ERoomOjective.ExterminateTarget:
                    foreach (var item in RoomTargets)
                    {
                        if (item.Alive)
                        {
                            return false;
                        }
                    }

                    return true;
                case ERoomOjective.BufferStone:
                    return BsComplete();
                default:
                    return false;
            }
        }

        bool ExitZoneComplete(ERoomOjective roomOjective)
        {
            var complete = false;
            switch (roomOjective)
            {
                // Completes as soon as one player unit stands on an exit whose direction is not
                // unlocked yet. That exit's direction is also stored as the next-room direction. A
                // unit on a North exit while North is already unlocked does not count.
                case ERoomOjective.PlayerExit:
                    foreach (var item in _playerParty.Instances)
                    {
                        if (item.CurrentNode != null && ExitZoneNodes.TryGetValue(item.CurrentNode, out var node) && !UnlockedDirections.Contains(node.direction))
                        {
                            _nextRoomDirection = node.direction;
                            complete = true;
                            break;
                        }
                    }
                    break;
                // Every placed player unit must stand on some exit square, whatever its direction. An
                // empty party counts as complete.
                case ERoomOjective.MoveToExitSquare:
                    complete = true;
                    foreach (var item in _playerParty.Instances)
                    {
                        if (item.CurrentNode != null && !ExitZoneNodes.ContainsKey(item.CurrentNode))
                        {
                            complete = false;
                            break;
                        }
                    }

                    break;
            }

            return complete;
        }

        /// <summary>
        /// Finds the smallest y among the tactic map's nodes and succeeds once any placed player
        /// unit is within 5 rows of it. For example, with a minimum of -10, a unit at y -6 gives a
        /// difference of 4 and the objective is complete. It fails with an error log when no flow
        /// manager is assigned.
        /// </summary>
        bool BsComplete()
        {
            int highestY = int.MaxValue;
            if (_flow == null)
            {
                Debug.LogError(name + " no _flow!", gameObject);
                return false;
            }

            foreach (var item in _flow.TacticMap.Nodes)
            {
                highestY = Mathf.Min(item.Coordinates.y, highestY);
            }

            foreach (var item in _playerParty.Instances)
            {
                if (item.CurrentNode == null)
                {
                    continue;
                }

                if (item.CurrentNode.Coordinates.y - highestY <= 5)
                {
                    return true;
                }
            }

            return false;
        }

        struct SLockShowBoss : IDisposable
        {
            public void Dispose()
            {
                TacticMapRoom.LockShowBoss = false;
            }
        }

        struct SForceInstantReveal : IDisposable
        {
            public void Dispose()
            {
                TacticMapRoom.ForceInstantReveal = false;
            }
        }

        /// <summary>
        /// A value type, so an entry read from NextRoomContext is a copy, and changes only stick
        /// once the entry is stored back. The two next-room lists stay null for directions computed
        /// without a neighbour.
        /// </summary>
        struct SNextRoomContext
        {
            public List<Node> frontier;
            public List<Node> nextRoomFrontier;
            public List<Node> nextRoomNodes;
        }
    }
}
