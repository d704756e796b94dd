/*
 * Builds a playable tactic map from a room and keeps adding to it as further rooms are linked,
 * restored or loaded. Compute must run first: it builds the navigation graph, stores it in
 * ComputedGraph, and on a fresh start spawns the player party. ComputeRoom then fills a room with
 * props, interactions, exit zones, a boss, vehicles, prisoners, miners, enemies and escorts.
 * ConnectRoom and ComputeDisjointedRoom reach ComputeRoom again for later rooms, and the Restore
 * methods rebuild saved objects instead of spawning. Addressables handles gathered along the way
 * are held until ReleaseDependencies frees them.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Alert;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Difficulty;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Values;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Tilemaps;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "TacticMapFactory", menuName = "ValleLia/TacticMap/TacticMapFactory")]
    public class TacticMapFactory : ScriptableObject
    {
        /// <summary>
        /// Table that turns a tile on a node into a prop, and that rebuilds props created at
        /// runtime from saved data.
        /// </summary>
        [SerializeField] PropModuleConfigTable _propsTable;

        [SerializeField] VehicleInstanceFactory _vehicleFactory;
        /// <summary>
        /// Handed to the graph's history setup in Compute.
        /// </summary>
        [SerializeField] ApplyVehicleBonuses _applyVehicleBonuses;

        [SerializeField] CharacterInstanceFactory _characterInstanceFactory;

        [SerializeField] BossInstanceFactory _bossFactory;
        /// <summary>
        /// Applies saved boss state to the graph's boss in RestoreBoss.
        /// </summary>
        [SerializeField] AbstractBossTable _bossControllerTable;

        [SerializeField] PrisonerFactory _prisonerFactory;
        [SerializeField] MinerFactory _minerFactory;

        /// <summary>
        /// Gives how many enemies of each level (1 to 3) a given total should hold, and the lowest
        /// level to fall back on.
        /// </summary>
        [SerializeField] AlertLevelContext _alertLevel;

        /// <summary>
        /// Every vehicle spawned or restored is appended here; Compute clears it at the start of
        /// each map.
        /// </summary>
        [SerializeField] VehicleInstanceList _vehicleList;

        [SerializeField] PropList _propList;
        /// <summary>
        /// Cleared in ReleaseDependencies; its cache is rebuilt as the last step of ComputeRoom.
        /// </summary>
        [SerializeField] DepthSorting _depthSorting;

        [SerializeField] TacticMapRoom _roomPrefab;

        /// <summary>
        /// Read with SafeGetValue and passed into the spawn parameters when a map starts fresh.
        /// </summary>
        [SerializeField] IntValue _campaignCompletionCount;
        [SerializeField] IntValue _regionsWonInRunCount;

        /// <summary>
        /// Passed to TilemapGraph.RemoveRoom when a room is destroyed.
        /// </summary>
        [SerializeField] CanReviveComputer _canRevive;

        [SerializeField] RoomProfileDifficultyTable _difficultyTable;

        /// <summary>
        /// Missions in this list get three players, whatever the number of player spawns in the
        /// room.
        /// </summary>
        [SerializeField] List<MissionSheet> _missionsOverridePlayersCount;

        #region Profiler

        /// <summary>
        /// Tiles per room tilemap for one node, created on first use with room for 10 tilemaps.
        /// </summary>
        Dictionary<RoomTilemap, List<MsTile>> _currentNodeTiles;
        Dictionary<RoomTilemap, List<MsTile>> CurrentNodeTiles
        {
            get => _currentNodeTiles ??= new Dictionary<RoomTilemap, List<MsTile>>(10);
        }

        #endregion

        /// <summary>
        /// Handles from LoadDependencies, released with Addressables.Release.
        /// </summary>
        List<AsyncOperationHandle> _dependenciesLoadOperations = new List<AsyncOperationHandle>();
        /// <summary>
        /// Handles from every vehicle or delayed-vehicle instantiation, released with
        /// Addressables.ReleaseInstance in ReleaseDependencies.
        /// </summary>
        List<AsyncOperationHandle> _vehicleInstantiateOperations = new List<AsyncOperationHandle>();

        /// <summary>
        /// When set, ConnectRoom links the neighbour's graph synchronously and does not run
        /// ComputeRoom on it.
        /// </summary>
        public bool immediateMode;
        List<PropNodeCache> _propsNodeCache;
        /// <summary>
        /// Created on first use with a capacity of 1000; ComputeProps frees and clears it on each
        /// room pass.
        /// </summary>
        List<PropNodeCache> PropsNodeCache { get => _propsNodeCache ??= new List<PropNodeCache>(1000); }

        Stopwatch _sw;
        /// <summary>
        /// Times each loading step for LogAndRestart; created on first use.
        /// </summary>
        Stopwatch sw { get => _sw ??= new Stopwatch(); }

        /// <summary>
        /// The graph built by the latest Compute. ComputeRoom and its spawn steps work on this
        /// graph, so it must be set before any room is computed.
        /// </summary>
        internal TacticMapGraph ComputedGraph { get; private set; }

        internal CharacterInstanceFactory UnitFactory => _characterInstanceFactory;

        /// <summary>
        /// Order matters. Caches and lists are reset first, and the FX table is loaded before
        /// anything can play effects. The graph gets its flow, prop list and history, then its
        /// Dijkstra data, before the tilemap graph is pointed at it. When restoring, spawn
        /// parameters and the party are skipped because saved data brings them back. Room contents
        /// are computed last, so that targets and phase-transition vehicles can see the spawned
        /// agents and _vehicleList.
        /// </summary>
        internal IEnumerator Compute(TacticMapFlowManager flow, TilemapGraph tilemapGraph, Grid grid, TacticMapRoom room, bool restore)
        {
            PropsCache.ClearCache();
            RestartSW();
            _characterInstanceFactory.Prepare();
            _prisonerFactory.Prepare();
            _minerFactory.Prepare();
            _vehicleList.Clear();
            _propList.Clear();
            yield return FxPlayer.LoadTable();
            LogAndRestart("Loading FX Table");

            ComputedGraph = new TacticMapGraph(tilemapGraph, room.RoomInstance, grid);
            ComputedGraph.Flow = flow;
            _propList.SetGraph(ComputedGraph);
            ComputedGraph.SetupHistory(_applyVehicleBonuses);
            yield return ComputedGraph.ComputeDijkstra(room);
            tilemapGraph.SetGraph(ComputedGraph);
            LogAndRestart("Computing Dijkstra");

            if (!restore)
            {
                // The casting keeps only the low 32 bits of the clock ticks, so each fresh map
                // gets a different seed.
                int seed = (int)System.DateTime.Now.Ticks;
                int campaignCompletionCount = _campaignCompletionCount.SafeGetValue();
                int regionsWonInRunCount = _regionsWonInRunCount.SafeGetValue();
                ComputedGraph.SetUpSpawnParameters(seed, campaignCompletionCount, regionsWonInRunCount, _difficultyTable);
                // The profile is picked from RoomSeeds, which only exist after
                // SetUpSpawnParameters has run with the seed.
                room.RoomInstance.PickAndSetUpSpawnProfile(ComputedGraph.RoomSeeds);

                // The party size is the number of player spawns in the room, unless the mission is
                // in the override list; for example, a room with 2 player spawns in a listed
                // mission still spawns 3.
                int playersCount = ComputedGraph.CountPlayerSpawns();
                if (_missionsOverridePlayersCount.Contains(ComputedGraph.Mission()))
                {
                    playersCount = 3;
                }
                yield return _characterInstanceFactory.SpawnPlayerParty(playersCount, room.NextRoomDirection, restore, ComputedGraph);
            }
            LogAndRestart("Spawning allies");

            // NodesHash covers the first room's nodes, so props and spawns are placed only on
            // them.
            yield return ComputeRoom(ComputedGraph, grid, room, ComputedGraph.NodesHash, restore);
            _characterInstanceFactory.ChooseRandomTargets(ComputedGraph, room);
            _characterInstanceFactory.JupiterKingPhaseTransitionRestoreVehicles(ComputedGraph, _vehicleList);
        }

        /// <summary>
        /// Sets the neighbour in place next to prev on the given side and adds its nodes to the
        /// graph. In the non-immediate path the graph is computed over frames and the room is then
        /// filled with ComputeRoom.
        /// </summary>
        internal IEnumerator ConnectRoom(Grid grid, TacticMapGraph graph, TacticMapRoom prev, TacticMapRoom neighbour, EDirection direction,
            bool restore)
        {
            RestartSW();

            if (immediateMode)
            {
                ConnectRoomImmediate(graph, prev, neighbour, direction);
            }
            else
            {
                // The neighbour must be moved before graph.ConnectRoom runs, because the
                // connection reads the room's position.
                var nextRoomPos = PlaceNeighbour(graph, prev.transform.position, prev.RoomInstance, neighbour.RoomInstance, direction);
                neighbour.transform.position = nextRoomPos;
                var computation = graph.ConnectRoom(prev, neighbour, grid, direction);
                yield return computation;
                // The node set of the new room alone; ComputeRoom uses it so that only this room
                // gets props and spawns.
                var nextRoomGraph = computation.computedGraph;
                LogAndRestart("Connect room");

                yield return ComputeRoom(graph, grid, neighbour, nextRoomGraph.Hashset, restore);
            }
        }

        /// <summary>
        /// Synchronous linking: places the neighbour, builds its Dijkstra graph at the combined
        /// offset and joins it to the tactic map.
        /// </summary>
        void ConnectRoomImmediate(TacticMapGraph tacticMap, TacticMapRoom current, TacticMapRoom neighbour, EDirection direction)
        {
            var room = current.RoomInstance;
            var nextRoom = neighbour.RoomInstance;

            var pos = room.transform.position;

            var nextRoomPos = PlaceNeighbour(tacticMap, pos, room, nextRoom, direction);
            nextRoom.transform.position = nextRoomPos;

            var offset = tacticMap.GetDijkstraGraphOffset(room, nextRoom, direction);

            // Offsets add up along the chain of rooms. If prev sits at graph offset (10, 0) and
            // the step between the two rooms is (12, 3), the neighbour's graph starts at (22, 3).
            var prevOffset = current.GraphOffset;
            offset += prevOffset;
            DijkstraGraph nextRoomGraph = GetDijkstra(nextRoom, offset);

            tacticMap.ConnectGraph(room, nextRoom, nextRoomGraph, direction);

            // Stored on the neighbour so that the next room linked from it adds on from here.
            neighbour.GraphOffset = offset;
        }

        /// <summary>
        /// Builds a room's Dijkstra graph at once; the list is scratch space for neighbours, sized
        /// for 100 entries.
        /// </summary>
        public static DijkstraGraph GetDijkstra(Room room, Vector2Int offset)
        {
            var neighbours = new List<Node>(100);
            return TacticMapGraph.ComputeGraphImmediate(room, offset, neighbours);
        }

        /// <summary>
        /// Same as GetDijkstra, but returns an async computation that a coroutine can wait on.
        /// </summary>
        public static TilemapGraphComputer.AsyncComputeGraph GetDijkstraAsync(Room room, Vector2Int offset)
        {
            var neighbours = new List<Node>(100);
            return TacticMapGraph.ComputeGraphAsync(room, offset, neighbours);
        }

        /// <summary>
        /// Spawns a vehicle from its sheet and plays the reveal in the first room. onTouchGround is
        /// handed to the reveal, which decides when it runs.
        /// </summary>
        internal IEnumerator SpawnAndRevealVehicle(TacticMapGraph graph, VehicleSheet sheet, Node node, IEnumerator onTouchGround)
        {
            var prefabRef = _vehicleFactory.GetPrefabRef(sheet);
            if (prefabRef == null)
            {
                // Without a prefab the vehicle is skipped with a logged error, and nothing is
                // added to the graph or _vehicleList.
                Debug.LogError(string.Format("Can't found VehiclePrefab for {0} in the {1}", sheet, _vehicleFactory), _vehicleFactory);
                yield break;
            }

            // Not parented and tracked; the handle is kept so ReleaseDependencies can release the
            // instance.
            var vehicleInstantiateOperation = Addressables.InstantiateAsync(prefabRef.RuntimeKey, null, false, true);
            _vehicleInstantiateOperations.Add(vehicleInstantiateOperation);
            yield return vehicleInstantiateOperation;

            var vehicle = vehicleInstantiateOperation.Result.GetComponent<VehicleInstance>();
            yield return SetUpVehicle(graph, node, sheet, vehicle);
            // Shown before the reveal so that the reveal animates a visible object.
            vehicle.Show();
            yield return graph.FirstRoom.RoomReveal.RevealVehicle(vehicle.gameObject, onTouchGround);
            // The vehicle joins the graph and _vehicleList only after the reveal has finished.
            graph.AddVehicle(vehicle);
            _vehicleList.Add(vehicle);
        }

        /// <summary>
        /// Chooses a level for one extra enemy from what the alert level allows for a party one
        /// larger than now. Each level's weight is its target count minus the enemies already at
        /// that level. For example, with 3 enemies the total is 4; if the targets are 2, 1, 1 and
        /// the party holds 2, 1, 0, the weights are 0, 0, 1. If TryRandomDictionary fails, the
        /// alert level's minimum level is used instead.
        /// </summary>
        internal IEnumerator SpawnEnemy(TacticMapGraph graph, EnemySheet sheet, Node node, EDirection direction, bool isAssist)
        {
            int enemiesCount = _characterInstanceFactory.EnemyParty.Instances.Count + 1;
            int level1Count = 0, level2Count = 0, level3Count = 0;
            _alertLevel.GetEnemiesCountPerLevel(enemiesCount, ref level1Count, ref level2Count, ref level3Count);
            _characterInstanceFactory.EnemyParty.CountEnemyLevels(out int currentLevel1, out int currentLevel2, out int currentLevel3);

            using (PoolableDictionary<int, int>.Pool(out var levelWeights))
            using (PoolableList<int>.Pool(out var levels))
            {
                levels.Add(1);
                levels.Add(2);
                levels.Add(3);
                levelWeights[1] = level1Count - currentLevel1;
                levelWeights[2] = level2Count - currentLevel2;
                levelWeights[3] = level3Count - currentLevel3;

                int level = 0, randomIndex = 0;
                if (!levels.TryRandomDictionary(levelWeights, ref level, ref randomIndex))
                {
                    level = _alertLevel.MinEnemyLevel();
                }

                yield return SpawnEnemy(graph, sheet, node, direction, level, isAssist);
            }
        }

        /// <summary>
        /// Spawns an enemy of a set level on a node. The factory writes the instance into a pooled
        /// wrapper, and the value is read before the wrapper goes back to the pool. A null result
        /// adds nothing.
        /// </summary>
        internal IEnumerator SpawnEnemy(TacticMapGraph graph, EnemySheet sheet, Node node, EDirection direction, int level, bool isAssist)
        {
            CharacterInstance enemy;
            using (var wrapper = PoolableWrapper<CharacterInstance>.Pool())
            {
                yield return _characterInstanceFactory.SpawnEnemy(graph, wrapper, sheet, level, direction, isAssist, false, false, null);
                enemy = wrapper.value;
            }

            if (enemy.IsNull())
                yield break;

            enemy.SetNode(node);
            graph.AddAgent(enemy);
            if (graph != null)
            {
                // Records a history entry after the enemy joins the graph.
                graph.History.RecordMisc();
            }
        }

        /// <summary>
        /// Registers a single prop with the graph and runs the same destructible node swap used for
        /// props built in batches, through a pooled one-item list.
        /// </summary>
        internal void AddProp(TacticMapGraph graph, Prop prop)
        {
            graph.AddProp(prop);
            using (PoolableList<Prop>.Pool(out var props))
            {
                props.Add(prop);
                SetupDestructiblesVirtualNodes(graph, props);
            }
        }

        /// <summary>
        /// Makes a prop on a node, with an optional room and tilemap, and registers it through
        /// AddProp.
        /// </summary>
        internal Prop SpawnProp(TacticMapGraph graph, Node node, TacticMapRoom room = null, Tilemap tilemap = null)
        {
            var prop = new Prop(node, room, tilemap, true);
            AddProp(graph, prop);
            return prop;
        }

        /// <summary>
        /// Spawns an assist unit, places it on the node and returns it to the caller through
        /// agentWrapper.
        /// </summary>
        internal IEnumerator SpawnPlayerAssist(TacticMapGraph graph, CharacterMissionConfig config, EDirection direction, Node node, PoolableWrapper<CharacterInstance> agentWrapper)
        {
            var spawn = _characterInstanceFactory.SpawnAssist(direction, config);
            yield return spawn;
            var agent = spawn.instance;
            agent.SetNode(node);
            graph.AddAgent(agent);
            agentWrapper.value = agent;
        }

        /// <summary>
        /// The factory fills its own pooled wrapper. The agent is copied into the caller's wrapper
        /// before that pool is released, so the caller keeps a valid reference.
        /// </summary>
        internal IEnumerator SpawnPlayerUnit(TacticMapGraph graph, CharacterMissionConfig config, EDirection direction, Node node, PoolableWrapper<CharacterInstance> agentWrapper)
        {
            using (var pAgent = PoolableWrapper<CharacterInstance>.Pool())
            {
                yield return _characterInstanceFactory.SpawnPlayerUnit(config, direction, graph, pAgent);
                var agent = pAgent.value;
                agent.SetNode(node);
                graph.AddAgent(agent);
                agentWrapper.value = agent;
            }
        }

        /// <summary>
        /// Shows the agent and, when an animation id is given, plays it facing the agent's current
        /// direction. Without an id, the agent is only shown.
        /// </summary>
        public IEnumerator RevealEnemyWithAnim(CharacterInstance agent, string anim, int skipFrames = 0)
        {
            agent.Show();
            if (!ListExtensions.IsNullOrEmpty(anim))
            {
                // The animation is started as its own coroutine so that SkipFrames can move it
                // forward before this routine waits for it to end.
                var animRoutine = CoroutineHelper.StartCoroutine(agent.View.PlayAnimRoutine(anim, agent.CurrentDirection, null, false));
                if (skipFrames > 0)
                {
                    agent.SkipFrames(skipFrames);
                }
                yield return animRoutine;
            }
        }

        /// <summary>
        /// Rebuilds a saved vehicle. The GetPrefabRef overload also resolves the sheet from the
        /// saved id, and the node comes from the saved coordinates.
        /// </summary>
        public IEnumerator RestoreVehicle(TacticMapGraph graph, VehicleInstanceData data)
        {
            var prefabRef = _vehicleFactory.GetPrefabRef(data.sheet, out VehicleSheet sheet);
            if (prefabRef == null)
            {
                Debug.LogError(string.Format("Can't found VehiclePrefab for {0} in the {1}", data.sheet, _vehicleFactory), _vehicleFactory);
                yield break;
            }

            var vehicleInstantiateOperation = Addressables.InstantiateAsync(prefabRef.RuntimeKey, null, false, true);
            _vehicleInstantiateOperations.Add(vehicleInstantiateOperation);
            yield return vehicleInstantiateOperation;

            var vehicle = vehicleInstantiateOperation.Result.GetComponent<VehicleInstance>();
            var node = graph.GetNodeByCoordinates(data.node);
            yield return SetUpVehicle(graph, node, sheet, vehicle);
            // The vehicle is added to the first revealed room when there is one; with none, this
            // step is skipped.
            graph.TilemapGraph.RevealedRooms.SafeGet(0)?.AddVehicle(vehicle);
            // Saved state is applied after the base setup, so it overrides what Init and NewTurn
            // set.
            yield return vehicle.Restore(data, graph);
            graph.AddVehicle(vehicle);
            _vehicleList.Add(vehicle);
        }

        /// <summary>
        /// Rebuilds a vehicle call that was still pending. A delayed-invocation prefab is made and
        /// given the sheet, the node, the agent whose UniqueId matches the saved user, and the
        /// turns left before the vehicle appears.
        /// </summary>
        public IEnumerator RestoreDelayedVehicle(TacticMapGraph graph, DelayedVehicleData data)
        {
            var prefabRef = _vehicleFactory.DelayedVehicleInvocationPrefabRef;
            _vehicleFactory.GetPrefabRef(data.vehicleSheetId, out VehicleSheet sheet);

            var vehicleInstantiateOperation = Addressables.InstantiateAsync(prefabRef.RuntimeKey, null, false, true);
            _vehicleInstantiateOperations.Add(vehicleInstantiateOperation);
            yield return vehicleInstantiateOperation;

            var invocation = vehicleInstantiateOperation.Result.GetComponent<DelayedVehicleInvocation>();
            var node = graph.GetNodeByCoordinates(data.node);
            var user = graph.Agents.Find(agent => agent.UniqueId == data.userId);
            yield return invocation.Init(graph, user, sheet, node, data.turnsBeforeSpawn);
        }

        /// <summary>
        /// The prisoner factory does the work; this only passes the call on.
        /// </summary>
        public IEnumerator RestorePrisoner(TacticMapGraph graph, PrisonerData data)
        {
            return _prisonerFactory.RestorePrisoner(graph, data);
        }

        public IEnumerator RestoreMiner(TacticMapGraph graph, MinerData data)
        {
            return _minerFactory.RestoreMiner(graph, data);
        }

        /// <summary>
        /// Restores fallbacks on the first prop whose unique id equals the saved one and stops
        /// there; with no match, nothing changes.
        /// </summary>
        public void RestorePropFallbacks(TacticMapGraph graph, PropData data)
        {
            foreach (var prop in graph.AllProps)
            {
                if (prop.UniqueId == data.uniqueId)
                {
                    prop.RestoreFallbacks(data);
                    return;
                }
            }
        }

        public IEnumerator RestoreProp(TacticMapGraph graph, PropData data, MsTile tile = null)
        {
            // A prop with no unique id that is still active was created at runtime, so it is
            // rebuilt from the table, with the tile it showed. The matching pass below is for the
            // props placed with the map: an empty id would match any prop created at runtime.
            if (ListExtensions.IsNullOrEmpty(data.uniqueId) && data.active)
            {
                using (var propWrapper = PoolableWrapper<Prop>.Pool())
                {
                    yield return _propsTable.Restore(graph, data, propWrapper);
                    if (propWrapper.value != null)
                    {
                        propWrapper.value.SetTile(tile);
                        AddProp(graph, propWrapper.value);
                    }
                }
            }

            // When the branch above has run, the saved id is empty, so this loop finds no match
            // for that data. An empty id that is not active does nothing at all.
            foreach (var prop in graph.AllProps)
            {
                if (!ListExtensions.IsNullOrEmpty(prop.UniqueId) && prop.UniqueId == data.uniqueId)
                {
                    prop.Restore(graph, data);
                    break;
                }
            }
        }

        /// <summary>
        /// Spawns a fresh boss from the saved sheet id at the saved node, in the first revealed
        /// room.
        /// </summary>
        public IEnumerator RespawnBoss(TacticMapGraph graph, BossData data)
        {
            var node = data.node.GetNode(graph);
            var sheet = _bossFactory.GetSheet(data.sheetId);
            var room = graph.RevealedRoomsContext.RevealedRooms.SafeGet(0);
            yield return _bossFactory.Spawn(sheet, graph, node, room);
        }

        /// <summary>
        /// Applies saved state to the boss the graph already holds, through the boss table, using
        /// the AiController found in the scene.
        /// </summary>
        public IEnumerator RestoreBoss(TacticMapGraph graph, BossData data)
        {
            var aiController = FindObjectOfType<AiController>();
            var boss = graph.Boss;
            yield return _bossControllerTable.Restore(aiController, graph, boss, data);
        }

        /// <summary>
        /// Preloads the assets a mission needs: the FX table, the first room's prefab and every
        /// character animation set named by that room for the escort prefix. A null mission loads
        /// nothing.
        /// </summary>
        public IEnumerator LoadDependencies(MissionSheet mission)
        {
            if (mission == null)
                yield break;

            RestartSW();
            yield return FxPlayer.LoadTable();

            string firstRoomData = null;
            var roomId = mission.GetFirstRoomId(ref firstRoomData);
            var roomLoadOperation = Addressables.LoadAssetAsync<GameObject>(roomId);
            yield return roomLoadOperation;

            // Stored after the wait, and before the Room check, so the handle is released even
            // when the prefab has no Room component.
            _dependenciesLoadOperations.Add(roomLoadOperation);
            var room = roomLoadOperation.Result.GetComponent<Room>();
            if (room.IsNull())
            {
                Debug.LogError("We can't load dependency of the mission " + mission.UniqueId + " because the room " + roomId + " doesn't exist.", mission);
                yield break;
            }

            using (var animIds = PoolableList<string>.Pool())
            {
                room.FillAnimIds(_characterInstanceFactory.EscortSheet.Prefix, animIds.List);
                // Animation sets load one after another, and each handle is kept for
                // ReleaseDependencies.
                foreach (var animId in animIds.List)
                {
                    var animationsLoadOperation = CharacterAnimationsTable.LoadAsync(animId);
                    _dependenciesLoadOperations.Add(animationsLoadOperation);
                    yield return animationsLoadOperation;
                }

                LogAndRestart("Loading " + mission.DisplayName + " dependencies");
            }
        }

        /// <summary>
        /// Frees what LoadDependencies and the vehicle spawns took. Loaded assets use Release and
        /// instantiated vehicles use ReleaseInstance. Both lists are cleared so a second call frees
        /// nothing twice.
        /// </summary>
        public void ReleaseDependencies()
        {
            _depthSorting.Clear();
            PropsCache.ClearCache();
            FxPlayer.ReleaseTable();

            foreach (var operation in _dependenciesLoadOperations)
            {
                Addressables.Release(operation);
            }
            _dependenciesLoadOperations.Clear();

            foreach (var operation in _vehicleInstantiateOperations)
            {
                Addressables.ReleaseInstance(operation);
            }
            _vehicleInstantiateOperations.Clear();
        }

        /// <summary>
        /// Entry from a room handle; always a fresh computation, never a restore.
        /// </summary>
        public IEnumerator ComputeDisjointedRoom(TacticMapGraph graph, RoomHandle nextRoom, Vector3 offset, bool destroyPrevRoom)
        {
            return ComputeDisjointedRoom(graph, nextRoom.Id, offset, destroyPrevRoom, false);
        }

        /// <summary>
        /// Adds a room that is not joined to the previous one, placed at an offset from the last
        /// revealed room. The whole process runs inside the factory's enemy spawn scope.
        /// </summary>
        public IEnumerator ComputeDisjointedRoom(TacticMapGraph graph, string nextRoomId, Vector3 offset, bool destroyPrevRoom, bool restore)
        {
            using (_characterInstanceFactory.GetEnemySpawnScope())
            {
                var grid = graph.Grid;
                var room = Instantiate(_roomPrefab, grid.transform);
                yield return room.Prepare(nextRoomId);

                // Read before the optional destroy below, because the new room's position and
                // bounds are taken from it.
                var prevRoom = graph.RevealedRoomsContext.RevealedRooms.Last();
                var prevPos = prevRoom.transform.position;
                room.transform.position = prevPos + offset;

                var prevCell = grid.WorldToCell(prevPos);
                // Bounds offsets add up in cells. If the last room sits at cell (0, 0) with bounds
                // offset (5, 0) and the offset lands on cell (20, 0), the new room gets (25, 0).
                var boundsOffset = grid.WorldToCell(prevPos + offset) - prevCell + prevRoom.BoundsOffset;
                room.SetBoundsOffset(boundsOffset);

                if (destroyPrevRoom)
                {
                    DestroyRoom(graph, prevRoom);
                }

                // Registered with a fixed Up direction and the offset, so the room has an entry in
                // RevealedRoomsContext before any spawn reads it.
                graph.RevealedRoomsContext.Add(room, new MissionPathEntry(nextRoomId, null, EDirection.Up, 0, false, -1, offset), null);

                // The room's graph is computed separately, and its nodes and edges are then merged
                // into the existing graph.
                var newGraph = new TacticMapGraph(graph.TilemapGraph, room.RoomInstance, grid);
                yield return newGraph.ComputeDijkstra(room);
                graph.AddNodes(newGraph.NodesList);
                graph.Edges.AddRange(newGraph.Edges);

                RestartSW();
                // Only the new room's nodes are filled with props and spawns.
                yield return ComputeRoom(graph, grid, room, newGraph.NodesHash, restore);
            }
        }

        /// <summary>
        /// Clears the extended graph's nodes and removes the room from the tilemap graph; without a
        /// tilemap graph, nothing happens.
        /// </summary>
        public void DestroyRoom(TacticMapGraph graph, TacticMapRoom room)
        {
            if (graph.TilemapGraph.IsNotNull())
            {
                graph.ExtendGraph.ClearAndDeactivateNodes();
                graph.TilemapGraph.RemoveRoom(room, true, _canRevive);
            }
        }

        /// <summary>
        /// World position for a neighbour room: the room offset plus the anchor offset in cells,
        /// with z set to 0.
        /// </summary>
        public static Vector3 PlaceNeighbour(TacticMapGraph tacticMap, Vector3 prevPos, Room prev, Room neighbour, EDirection direction)
        {
            var nextRoomOffset = TacticMapGraphExtensions.GetNextRoomOffset(tacticMap.Grid, prevPos, prev, neighbour, direction);
            var anchorsOffset = tacticMap.GetAnchorsOffset(prev, neighbour, direction);
            var grid = tacticMap.Grid;
            // Taking CellToWorld of the origin away turns the cell offset into a world vector that
            // does not depend on where the grid sits.
            var anchorsWorldOffset = grid.CellToWorld(new Vector3Int(anchorsOffset.x, anchorsOffset.y, 0)) - grid.CellToWorld(default(Vector3Int));
            return (nextRoomOffset + anchorsWorldOffset).SetZ(0f);
        }

        /// <summary>
        /// Collects the tiles on one node, per tilemap, into CurrentNodeTiles and asks the prop
        /// table for a prop for each tile. Props it returns are appended to newProps. The caller
        /// must empty the dictionary between nodes, or earlier tiles are read again.
        /// </summary>
        public static void ComputeProps(TacticMapFactory factory, PropModuleConfigTable _propsTable, TacticMapGraph graph, DijkstraGraph dijkstra, Room room, Grid grid, Node node,
            Dictionary<RoomTilemap, List<MsTile>> CurrentNodeTiles, List<Prop> newProps, HashSet<Node> nodes)
        {
            var elevatedPosition = node.RoundedElevatedPosition();
            room.FillTiles(CurrentNodeTiles, node.Position, elevatedPosition, node.Coordinates.z);
            // A node with no tiles on any tilemap gives no props.
            if (DictionaryExtensions.IsNullOrEmpty(CurrentNodeTiles))
                return;

            foreach (var tiles in CurrentNodeTiles)
            {
                foreach (var tile in tiles.Value)
                {
                    var prop = _propsTable.GetProp(factory, graph, null, tiles.Key.Tilemap, tile, node, dijkstra, nodes);
                    if (prop != null)
                    {
                        newProps.Add(prop);
                    }
                }
            }
        }

        /// <summary>
        /// Fills one room. Most steps use ComputedGraph rather than graph, so Compute must already
        /// have run. Props come before interactions and exit zones, which read props and nodes.
        /// When restoring, every spawn step is skipped. Neighbour preparation and the depth cache
        /// come last, after everything is placed.
        /// </summary>
        IEnumerator ComputeRoom(TacticMapGraph graph, Grid grid, TacticMapRoom room, HashSet<Node> nodes, bool restore)
        {
            graph.ClearExtendedDuplicates();
            // Picked here as well, so that rooms reached through ConnectRoom or
            // ComputeDisjointedRoom also get a spawn profile.
            room.RoomInstance.PickAndSetUpSpawnProfile(graph.RoomSeeds);

            yield return ComputeSpecialSpawns(room, ComputedGraph);
            LogAndRestart("Computing SpecialSpawns");

            // One node is handled per step of the enumerator, handed to ForeachTime with the
            // frame's delta time.
            yield return ExtensionsEnumerator.ForeachTime(ComputeProps(grid, room, nodes, ComputedGraph), Time.deltaTime);
            room.RoomInstance.LoadAddressables();
            SetUpInteractions(room);
            SetExitZone(ComputedGraph, room);
            LogAndRestart("Computing Props");

            if (!restore)
            {
                yield return PlaceBossInRoom(ComputedGraph, room);
                LogAndRestart("Spawning Boss");

                yield return PlaceVehiculesInRoom(ComputedGraph, room);
                LogAndRestart("Spawning Vehicles");

                yield return PlacePrisoners(ComputedGraph, room);
                LogAndRestart("Spawning Prisoners");

                yield return PlaceMiners(ComputedGraph, room);
                LogAndRestart("Spawning Miners");

                // Enemies are spawned inside the enemy spawn scope, and the scope closes before
                // escorts are added.
                using (_characterInstanceFactory.GetEnemySpawnScope())
                {
                    yield return SpawnRoomEnemies(ComputedGraph, room);
                    LogAndRestart("Spawning Enemies");
                }

                yield return SpawnEscort(ComputedGraph, room);
                LogAndRestart("Spawning Escort");
            }

            yield return room.PrepareNeighbourRooms(ComputedGraph);
            LogAndRestart("Preparing Neighbour Rooms");

            yield return ExtensionsEnumerator.ForeachTime(_depthSorting.BuildCache(), Time.deltaTime);
            LogAndRestart("Building Depth Cache");
        }

        void FixDuplicates(TacticMapGraph graph, List<Node> nodes)
        {
            Node duplicate = null;
            foreach (var node in nodes)
            {
                var coordinates = node.Coordinates;
                if (nodes.TryFind(n => n.Coordinates == coordinates, ref duplicate))
                {
                    Debug.LogWarning(string.Format("Trying to fix a duplicate node at {0}!", coordinates));
                }
            }
        }

        /// <summary>
        /// At most one boss: if the graph already has one, the room's boss spawn point is ignored.
        /// </summary>
        IEnumerator PlaceBossInRoom(TacticMapGraph graph, TacticMapRoom room)
        {
            if (graph.Boss.IsNotNull())
                yield break;

            var spawn = room.RoomInstance.GetBossSpawnPoint();
            if (!TryGetNode(graph, spawn, out var node))
                yield break;

            yield return _bossFactory.Spawn(null, spawn.boss, graph, node, room);
        }

        /// <summary>
        /// Finds a node for a boss spawn. Elevated spawns look up the elevated node and others the
        /// ground node. If the result is missing or above ground, it falls back to the elevated
        /// lookup, which must give a node that is not blocked. Returns false when the spawn has no
        /// boss.
        /// </summary>
        bool TryGetNode(TacticMapGraph graph, BossSpawn spawn, out Node node)
        {
            if (spawn == null || spawn.boss.IsNull())
            {
                node = null;
                return false;
            }

            node = spawn.elevated ? graph.GetNode(spawn.position, true) : graph.GetNodeGroundPosition(spawn.position);
            if (node == null || node.Elevation() > 0)
            {
                Debug.LogWarning(string.Format("Could not find a node on the Ground for boss {0}.\n", spawn) + "Try to found a Node in odd elevation.", spawn.boss);
                node = graph.GetNode(spawn.position, true);
                if (node == null || node.Blocked)
                {
                    Debug.LogError(string.Format("Could not find a node on in odd elevation for boss {0}.", spawn), spawn.boss);
                    return false;
                }
            }

            return node != null;
        }

        /// <summary>
        /// Spawns each vehicle picked for the room from its seeds, one after another. Points with
        /// no vehicle are skipped, and points with no node are logged and skipped.
        /// </summary>
        IEnumerator PlaceVehiculesInRoom(TacticMapGraph graph, TacticMapRoom room)
        {
            var spawnPoints = room.RoomInstance.GetVehicleSpawnPoints(graph.RoomSeeds);
            foreach (var spawn in spawnPoints)
            {
                if (spawn.vehicle == null)
                    continue;

                var node = graph.GetSpawnNode(spawn.position, spawn.isOdd, false);
                if (node == null)
                {
                    Debug.LogError(string.Format("Could not find a node for vehicle {0}", spawn), spawn.vehicle);
                    continue;
                }

                yield return SpawnVehicle(graph, spawn, node, room);
            }
        }

        IEnumerator PlacePrisoners(TacticMapGraph graph, TacticMapRoom room)
        {
            return _prisonerFactory.SpawnRoomPrisoners(graph, room, this);
        }

        IEnumerator PlaceMiners(TacticMapGraph graph, TacticMapRoom room)
        {
            return _minerFactory.SpawnRoomMiners(graph, room);
        }

        /// <summary>
        /// Creates a vehicle for a room spawn point and registers it with the room, when one is
        /// given, and with the graph and _vehicleList.
        /// </summary>
        IEnumerator SpawnVehicle(TacticMapGraph graph, VehicleSpawn spawn, Node node, TacticMapRoom room)
        {
            var sheet = spawn.vehicle;
            var prefabRef = _vehicleFactory.GetPrefabRef(sheet);
            if (prefabRef == null)
            {
                Debug.LogError(string.Format("Can't found VehiclePrefab for {0} in the {1}", sheet, _vehicleFactory), _vehicleFactory);
                yield break;
            }

            var vehicleInstantiateOperation = Addressables.InstantiateAsync(prefabRef.RuntimeKey, null, false, true);
            _vehicleInstantiateOperations.Add(vehicleInstantiateOperation);
            yield return vehicleInstantiateOperation;

            var vehicle = vehicleInstantiateOperation.Result.GetComponent<VehicleInstance>();
            yield return SetUpVehicle(graph, node, sheet, vehicle);
            if (room != null)
            {
                room.AddVehicle(vehicle);
            }
            graph.AddVehicle(vehicle);
            _vehicleList.Add(vehicle);

            // Armor is only lowered: a ratio of 1 or more keeps the vehicle's full armor.
            if (spawn.armorRatio < 1f)
            {
                vehicle.SetArmorRatio(spawn.armorRatio);
            }
        }

        /// <summary>
        /// Init has to finish before the name is set, because the name reads the sheet's display
        /// name. Every caller adds the vehicle to the graph afterwards, so the number is the count
        /// before it; with two vehicles already present, the name starts with 2.
        /// </summary>
        IEnumerator SetUpVehicle(TacticMapGraph graph, Node node, VehicleSheet sheet, VehicleInstance vehicle)
        {
            yield return vehicle.Init(sheet);
            vehicle.gameObject.name = string.Format("{0} {1}", graph.Vehicles.Count, sheet.DisplayName);
            vehicle.SetNode(node);
            vehicle.NewTurn();
        }

        /// <summary>
        /// Gives each enemy spawn point of the room a level, then spawns them. The alert level
        /// splits the number of points into counts per level, and RandomHelper turns those counts
        /// into a list of levels. Endemic spawns take the high levels first. Towers not taken by
        /// any enemy spawn point, and not yet revealed, are spawned afterwards facing right.
        /// </summary>
        IEnumerator SpawnRoomEnemies(TacticMapGraph graph, TacticMapRoom room)
        {
            List<EnemySpawn> spawnPoints = null;
            using (room.RoomInstance.PoolEnemySpawnPoints(graph.RoomSeeds, ref spawnPoints))
            using (graph.PoolPropModules<Tower>(out var towers))
            {
                // Enemies with no direction of their own face away from the room's next exit.
                var direction = room.NextRoomDirection.Reverse();

                int level1Count = 0, level2Count = 0, level3Count = 0;
                _alertLevel.GetEnemiesCountPerLevel(spawnPoints.Count, ref level1Count, ref level2Count, ref level3Count);
                var biome = graph.Biome();

                using (PoolableDictionary<int, int>.Pool(out var levelCounts))
                using (PoolableList<int>.Pool(out var levels))
                using (PoolEndemicSpawns(biome, spawnPoints, out var endemic))
                using (PoolableDictionary<EnemySpawn, int>.Pool(out var spawnLevels))
                {
                    levelCounts[1] = level1Count;
                    levelCounts[2] = level2Count;
                    levelCounts[3] = level3Count;
                    RandomHelper.PickFromAvailablePool(levelCounts, spawnPoints.Count, levels);
                    AssignSpawnLevels(spawnPoints, endemic, levels, spawnLevels);

                    foreach (var spawnLevel in spawnLevels)
                    {
                        yield return SpawnRoomEnemy(graph, room, spawnLevel.Key, direction, spawnLevel.Value, towers);
                    }
                }

                foreach (var tower in towers)
                {
                    if (tower.Revealed)
                        continue;

                    yield return SpawnTower(graph, tower, room, null, EDirection.Right);
                }

                // AssignSpawnLevels has already removed the endemic entries from this list; what
                // is left is freed here.
                spawnPoints.FreeAndClear();
            }
        }

        /// <summary>
        /// Returns the pool handle so the caller's using block gives the list back. A spawn is
        /// endemic when its enemy sheet's biome is the room's biome; with no biome the list stays
        /// empty. The shuffle changes which endemic spawns win the high levels.
        /// </summary>
        PoolableList<EnemySpawn> PoolEndemicSpawns(BiomeSheet biome, List<EnemySpawn> spawnPoints, out List<EnemySpawn> endemic)
        {
            var pool = PoolableList<EnemySpawn>.Pool(out endemic);
            foreach (var spawn in spawnPoints)
            {
                if (biome.IsNotNull() && spawn.enemySheet.IsNotNull() && spawn.enemySheet.Biome == biome)
                {
                    endemic.Add(spawn);
                }
            }
            endemic.Shuffle();
            return pool;
        }

        /// <summary>
        /// Each endemic spawn takes a level 3, or else a level 2, out of the list and leaves
        /// spawnPoints. The loop stops once neither is left. Other spawns get the remaining levels
        /// by index. For example, with levels [1, 3, 2, 1] and one endemic spawn A among A, B, C,
        /// D, A gets 3, and B, C, D get 1, 2, 1.
        /// </summary>
        void AssignSpawnLevels(List<EnemySpawn> spawnPoints, List<EnemySpawn> endemic, List<int> levels, Dictionary<EnemySpawn, int> spawnLevels)
        {
            foreach (var spawn in endemic)
            {
                if (levels.Contains(3))
                {
                    spawnLevels[spawn] = 3;
                    levels.Remove(3);
                    spawnPoints.Remove(spawn);
                }
                else if (levels.Contains(2))
                {
                    spawnLevels[spawn] = 2;
                    levels.Remove(2);
                    spawnPoints.Remove(spawn);
                }
                else
                {
                    break;
                }
            }

            for (int i = 0, count = spawnPoints.Count; i < count; i++)
            {
                var spawn = spawnPoints[i];
                // Past the end of the levels list, the spawn gets SafeGetWithDefault's default
                // value.
                int level = levels.SafeGetWithDefault(i);
                spawnLevels[spawn] = level;
            }
        }

        /// <summary>
        /// Places one spawn point's enemy. A spawn node inside a tower turns into that tower's
        /// spawn, even when the point has no enemy sheet. Otherwise the enemy needs a sheet and a
        /// free node.
        /// </summary>
        IEnumerator SpawnRoomEnemy(TacticMapGraph graph, TacticMapRoom room, EnemySpawn spawn, EDirection nextRoomDirection, int level, List<Tower> towers)
        {
            Node node;
            using (room.PoolNodes(out var roomNodes))
            {
                node = graph.GetSpawnNode(roomNodes, spawn.position, spawn.isOdd, true);
            }

            if (node == null)
            {
                var sheetName = spawn == null || !spawn.enemySheet.IsNotNull() ? "NO SHEET" : spawn.enemySheet.name;
                Debug.LogError("Could not find a node for enemy character " + sheetName, spawn.enemySheet);
                yield break;
            }

            Tower tower = null;
            if (towers.TryFind(t => t.ContainsNode(node), ref tower))
            {
                towers.Remove(tower);
                // Towers can only face left or right, so any direction other than Left becomes
                // Right.
                var towerDirection = spawn.overridenDirection != EDirection.Left ? EDirection.Right : EDirection.Left;
                yield return SpawnTower(graph, tower, room, spawn, towerDirection);
                yield break;
            }

            if (spawn.enemySheet == null || !graph.IsNodeFree(node))
                yield break;

            // None means the spawn point keeps the default facing passed in by the caller.
            var direction = spawn.overridenDirection == EDirection.None ? nextRoomDirection : spawn.overridenDirection;

            CharacterInstance enemy;
            using (var wrapper = PoolableWrapper<CharacterInstance>.Pool())
            {
                bool ambush = spawn != null && spawn.tags.Contains(EEnemySpawnPointTag.Ambush);
                bool sleeping = spawn != null && spawn.tags.Contains(EEnemySpawnPointTag.Sleeping);
                yield return _characterInstanceFactory.SpawnEnemy(graph, wrapper, spawn.enemySheet, level, direction, false, ambush, sleeping, room);
                enemy = wrapper.value;
            }

            if (enemy.IsNull())
                yield break;

            room.AddEnemyInstance(enemy, spawn);
            enemy.SetNode(node);
            graph.AddAgent(enemy);
            // The enemy is given the position of its room's entry among the revealed rooms, when
            // the room is registered there.
            if (graph.RevealedRoomsContext.Entries.TryGetValue(room, out var entry))
            {
                int roomIndex = graph.RevealedRoomsContext.Rooms.IndexOf(entry);
                enemy.SetRoomIndex(roomIndex);
            }
        }

        /// <summary>
        /// Spawns the enemy for a tower at level 1. Facing left flips the tower's sprite; any other
        /// direction is set to Right. With no spawn point, the tower is neither in ambush nor
        /// sleeping.
        /// </summary>
        IEnumerator SpawnTower(TacticMapGraph graph, Tower tower, TacticMapRoom room, EnemySpawn spawnPoint, EDirection direction = EDirection.Right)
        {
            if (direction == EDirection.Left)
            {
                tower.FlipX();
            }
            else
            {
                direction = EDirection.Right;
            }

            bool ambush = spawnPoint != null && spawnPoint.tags.Contains(EEnemySpawnPointTag.Ambush);
            bool sleeping = spawnPoint != null && spawnPoint.tags.Contains(EEnemySpawnPointTag.Sleeping);
            using (var wrapper = PoolableWrapper<CharacterInstance>.Pool())
            {
                yield return _characterInstanceFactory.SpawnTower(graph, wrapper, tower.EnemySheet, 1, direction, ambush, sleeping, room);
                var agent = wrapper.value;
                graph.AddAgent(agent);
                // The agent joins the graph before InitTower links it to the tower.
                graph.InitTower(agent, tower);
            }
        }

        /// <summary>
        /// Spawns an escort at each escort spawn point of the room, facing the next exit; points
        /// with no node are logged and skipped.
        /// </summary>
        IEnumerator SpawnEscort(TacticMapGraph graph, TacticMapRoom room)
        {
            var spawnPoints = room.RoomInstance.GetEscortSpawnPoints();
            foreach (var spawn in spawnPoints)
            {
                var node = graph.GetSpawnNode(spawn.position, spawn.isOdd, false);
                if (node == null)
                {
                    Debug.LogError(string.Format("Could not find a node for escort character at {0}", spawn.position), this);
                    continue;
                }

                var escortAsync = _characterInstanceFactory.SpawnEscort(room.NextRoomDirection, null, null);
                yield return escortAsync;
                var escort = escortAsync.instance;
                room.AddCharacter(escort);
                escort.SetNode(node);
                graph.AddAgent(escort);
            }
        }

        /// <summary>
        /// Reads the escort spawn points and spawns an escort at each, with the same steps as
        /// SpawnEscort.
        /// </summary>
        IEnumerator SpawnSpecial(TacticMapGraph graph, TacticMapRoom room)
        {
            var spawnPoints = room.RoomInstance.GetEscortSpawnPoints();
            foreach (var spawn in spawnPoints)
            {
                var node = graph.GetSpawnNode(spawn.position, spawn.isOdd, false);
                if (node == null)
                {
                    Debug.LogError(string.Format("Could not find a node for escort character at {0}", spawn.position), this);
                    continue;
                }

                var escortAsync = _characterInstanceFactory.SpawnEscort(room.NextRoomDirection, null, null);
                yield return escortAsync;
                var escort = escortAsync.instance;
                room.AddCharacter(escort);
                escort.SetNode(node);
                graph.AddAgent(escort);
            }
        }

        /// <summary>
        /// Marks the room's exit zone on both the room and the graph; markers with no node are
        /// logged and skipped.
        /// </summary>
        void SetExitZone(TacticMapGraph graph, TacticMapRoom room)
        {
            foreach (var exitZoneNode in room.RoomInstance.GetExitZoneNodes())
            {
                var node = graph.GetSpawnNode(exitZoneNode.transform.position, exitZoneNode.isOdd, false);
                if (node == null)
                {
                    Debug.LogError("Could not find a node for exit zone node");
                    continue;
                }

                room.AddExitZoneNode(node, exitZoneNode);
                graph.AddExitZoneNode(node);
            }
        }

        /// <summary>
        /// Fills the graph's special spawn list from the room at once and gives back no enumerator.
        /// </summary>
        IEnumerator ComputeSpecialSpawns(TacticMapRoom room, TacticMapGraph graph)
        {
            room.RoomInstance.FillSpecialSpawnPoints(graph.AllSpecialSpawns);
            return null;
        }

        /// <summary>
        /// Builds the props of a room node by node. The props table's covered nodes are reset
        /// first. New props are added to the graph only after every node is done, followed by the
        /// destructible node swap.
        /// </summary>
        IEnumerator ComputeProps(Grid grid, TacticMapRoom room, HashSet<Node> nodes, TacticMapGraph graph)
        {
            PropsNodeCache.FreeAndClear();
            _propsTable.ResetCoveredNodes(graph);

            using (PoolableDictionary<RoomTilemap, List<MsTile>>.Pool(out var dico))
            using (PoolableList<Prop>.Pool(out var newProps))
            {
                foreach (var node in nodes)
                {
                    // The shared dictionary is emptied for each node, as the static ComputeProps
                    // requires.
                    dico.Clear();
                    ComputeProps(this, _propsTable, graph, graph.NavigationGraph, room.RoomInstance, grid, node, dico, newProps, nodes);
                    yield return null;
                }

                graph.AddProps(newProps);
                SetupDestructiblesVirtualNodes(graph, newProps);
            }
        }

        /// <summary>
        /// Every prop with a Destructible module swaps its ground and elevated nodes in the graph.
        /// </summary>
        void SetupDestructiblesVirtualNodes(TacticMapGraph graph, List<Prop> newProps)
        {
            foreach (var prop in newProps)
            {
                if (prop.TryGetModule<Destructible>(out var destructible))
                {
                    destructible.SwapGroundAndElevatedNodes(graph);
                }
            }
        }

        /// <summary>
        /// Links switches to their targets. Points from the graph and the room are each mapped to
        /// their elevated node. A switch takes the id of the point on its origin node, and every
        /// other point with that id becomes one of its interactibles. With no point on the origin,
        /// the id stays null, and only points with a null id are linked.
        /// </summary>
        void SetUpInteractions(TacticMapRoom room)
        {
            using (PoolableList<InteractionPoint>.Pool(out var interactionPoints))
            using (ComputedGraph.PoolPropModules<InteractibleSwitch>(out var switches))
            using (PoolableDictionary<InteractionPoint, Node>.Pool(out var pointNodes))
            {
                ComputedGraph.FillInteractionPoints(interactionPoints);
                room.RoomInstance.FillInteractionPoints(interactionPoints);

                foreach (var point in interactionPoints)
                {
                    pointNodes[point] = ComputedGraph.GetNode(point.transform.position, true);
                }

                foreach (var interactibleSwitch in switches)
                {
                    string switchId = null;
                    foreach (var pointNode in pointNodes)
                    {
                        if (pointNode.Value == interactibleSwitch.Origin)
                        {
                            switchId = pointNode.Key.id;
                            break;
                        }
                    }

                    foreach (var pointNode in pointNodes)
                    {
                        if (pointNode.Key.id == switchId && pointNode.Value != interactibleSwitch.Origin)
                        {
                            interactibleSwitch.AddInteractible(ComputedGraph, pointNode.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when a cached entry for the same tilemap and tile has either of its cells equal to
        /// either given cell.
        /// </summary>
        bool HasEntry(Node node, RoomTilemap tilemap, MsTile tile, Vector3Int cell, Vector3Int groundCell)
        {
            foreach (var entry in PropsNodeCache)
            {
                if (entry.tilemap != tilemap || entry.tile != tile)
                    continue;

                if (entry.cell == cell || entry.cell == groundCell || entry.groundCell == cell || entry.groundCell == groundCell)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Logs the time since the last restart with rich-text colours, then restarts, so each
        /// message times only its own step.
        /// </summary>
        void LogAndRestart(string msg)
        {
            sw.Stop();
            Debug.Log(string.Format("<color=yellow>{0}</color> took <color=red>{1}</color> ms", msg, sw.ElapsedMilliseconds), this);
            RestartSW();
        }

        void RestartSW()
        {
            sw.Reset();
            sw.Start();
        }

        /// <summary>
        /// A pooled record of a tile seen at a cell and its ground cell on one tilemap.
        /// </summary>
        class PropNodeCache : IPoolable
        {
            public RoomTilemap tilemap;
            public MsTile tile;
            public Vector3Int cell;
            public Vector3Int groundCell;

            public void SetUp(RoomTilemap tilemap, MsTile tile, Vector3Int cell, Vector3Int groundCell)
            {
                this.tilemap = tilemap;
                this.tile = tile;
                this.cell = cell;
                this.groundCell = groundCell;
            }

            public override string ToString()
            {
                return string.Format("Tilemap: {0} | Tile: {1} | Cell: {2} | Groundcell: {3}", tilemap?.name, tile?.name, cell, groundCell);
            }

            public void Prepare()
            {
            }

            /// <summary>
            /// Clears every field so a reused entry carries nothing over from its last use.
            /// </summary>
            public void ResetElement()
            {
                tilemap = null;
                tile = null;
                cell = default;
                groundCell = default;
            }
        }
    }
}
