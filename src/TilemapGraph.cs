/*
 * Builds and grows a tactic map as a chain of rooms on a Unity grid. Room ids come from the
 * selected mission, or from each room's own NextRoom link when there is no mission. Each room
 * object is instantiated, offset next to the room it was revealed from, merged by the factory into
 * one computed graph, and recorded as a MissionPathEntry in the rooms context. ComputeGraph or
 * Restore must run first, because most other members read the computed graph. The reveal
 * coroutines share _latestRevealedRoom and _latestPoolId as the chain's moving end, and Clear
 * releases every Addressables load started here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Inputs;
using Rentetor.Tools.References;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Tilemaps;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/TacticMap/TilemapGraph")]
    public class TilemapGraph : MonoBehaviour
    {
        [SerializeField] private TacticMapView _view;
        [SerializeField] private TacticMapFactory _factory;
        [SerializeField] private Grid _grid;
        [SerializeField] private TacticMapRoom _firstRoom;
        [SerializeField] private TacticMapRoom _roomPrefab;
        /// <summary>
        /// Resolved on each access through SafeGetObject and may yield null. When it does, room
        /// progression follows the rooms' NextRoom links instead of the mission.
        /// </summary>
        [SerializeField] private MissionSheetReference _selectedMission;
        [SerializeField] private Cameras.TacticMapCamera _camera;
        /// <summary>
        /// Pause held after a single room reveal and after RevealAll, so the camera lingers on the
        /// result.
        /// </summary>
        [SerializeField] private Values.FloatValue _roomRevealPeekDuration;
        [SerializeField] private InputActionValueRef _revealReplayAction;
        [SerializeField] private LocalizedStringHandler _targetFeedback;
        
        /// <summary>
        /// Created lazily by RoomsContext. Clear empties this same instance rather than replacing
        /// it.
        /// </summary>
        private RevealedRoomsContext _context;

        // graph after rooms are completely revealed
        [NonSerialized] private TacticMapGraph _computedGraph;

        // current path
        [NonSerialized] private PathContext _currentPath;
        /// <summary>
        /// End of the room chain, set by SetLatestRoom from PrepareFirstRoom and ConnectRoom.
        /// Without a mission it alone decides whether another room follows.
        /// </summary>
        [NonSerialized] private TacticMapRoom _latestRevealedRoom;

        //feedback stuff
        [NonSerialized] private Tilemap _feedbackTilemap;

        /// <summary>
        /// Every Addressables handle started here, whether preloaded, coroutine or blocking, is
        /// kept so that Clear can release each one.
        /// </summary>
        private List<AsyncOperationHandle<GameObject>> _roomLoadOperations = new List<AsyncOperationHandle<GameObject>>();

        /// <summary>
        /// Pool id of the most recently chosen room. RevealRoom stores it in new entries, and
        /// AllRoomsCompleted passes it to the mission.
        /// </summary>
        private string _latestPoolId;
        /// <summary>
        /// Held so a new replay trigger can stop the previous replay before starting another.
        /// </summary>
        private WaitForRentetorCoroutine _revealReplayRoutine;

        /// <summary>
        /// Looked up with FindObjectOfType on first access and cached after that, so it is the
        /// first Tilemap found in the scene.
        /// </summary>
        private Tilemap FeedbackTilemap => _feedbackTilemap ??= FindObjectOfType<Tilemap>();
        /// <summary>
        /// Stamped into each new MissionPathEntry as its turn of reveal. It changes only through
        /// SetTurn.
        /// </summary>
        private int CurrentTurn { get; set; }
        
        
        /// <summary>
        /// True once ComputeGraph, RestoreFirstRoom or SetGraph has assigned a graph, and false
        /// again after Clear.
        /// </summary>
        public bool Initialized => _computedGraph != null;
        public Grid Grid => _grid;
        public TacticMapGraph Graph => _computedGraph;
        internal TacticMapView View => _view;
        public TacticMapCamera Camera => _camera;
        public RevealedRoomsContext RoomsContext => _context ??= new RevealedRoomsContext();
        public List<TacticMapRoom> RevealedRooms => RoomsContext.RevealedRooms;
        public MissionSheet Mission => _selectedMission.SafeGetObject();

        /// <summary>
        /// Prefers the mission's biome. Otherwise it scans revealed rooms in reveal order and takes
        /// the first room instance with a biome. It returns false, with biome null, when neither
        /// source has one.
        /// </summary>
        public bool TryGetBiome(out BiomeSheet biome)
        {
            biome = Mission?.Biome;
            if (biome != null)
            {
                return true;
            }

            foreach (var revealedRoom in RevealedRooms)
            {
                biome = revealedRoom?.RoomInstance?.Biome;
                if (biome != null)
                {
                    return true;
                }
            }

            return false;
        }
        
        public bool HasNextRoom
        {
            get
            {
                // With a mission, the mission judges whether any recorded entry still leads to a
                // room. Without one, only the latest room's NextRoom link counts.
                var mission = Mission;
                return mission != null
                    ? mission.HasNextRoom(RoomsContext.Rooms, null)
                    : _latestRevealedRoom.NextRoom != null;
            }
        }

        /// <summary>
        /// With a mission, this is true when some entry with a pending room matches a revealed room
        /// that is complete. Without one, the latest room must exist, have a next room and be
        /// complete.
        /// </summary>
        public bool ReadyToRevealNextRoom => Mission != null
            ? GetRoomToTransitionFrom(true, out _, out _)
            : _latestRevealedRoom != null && HasNextRoom && _latestRevealedRoom.IsComplete();

        public bool AllRoomsCompleted
        {
            get
            {
                // A dead boss ends the map at once, whatever rooms remain.
                if (_computedGraph.Boss != null && !_computedGraph.Boss.Alive)
                {
                    return true;
                }

                // This branch runs when the mission still lists a room after the last revealed
                // one. The result is true only if no reveal is pending and every revealed room is
                // complete.
                if (Mission?.HasNextRoom(RevealedRooms.Last()?.Id, _latestPoolId) == true)
                {
                    if (HasNextRoom)
                    {
                        return false;
                    }

                    foreach (var revealed in RevealedRooms)
                    {
                        if (!revealed.IsComplete())
                        {
                            return false;
                        }
                    }

                    return true;
                }

                // Reached without a mission, or when the mission reports nothing after the last
                // room. The chain is done only if the latest room is its final link and is
                // complete.
                if (_latestRevealedRoom != null && _latestRevealedRoom.NextRoom == null)
                {
                    return _latestRevealedRoom.IsComplete();
                }

                return false;
            }
        }

        private void OnGUI()
        {
            // Debug overlay: draws each prop's label at its barycentre, only while the admin debug
            // flag is on and a graph exists.
            if (_computedGraph == null || !TacticMapAdminInterface.IsDebugActive)
            {
                return;
            }

            foreach (var prop in _computedGraph.Props)
            {
                // Props carrying a Hole module get no label.
                if (prop.TryGetModule<Hole>(out _))
                    continue;

                IMGUIUtility.GUIBox(prop.Barycentre, new GUIContent(prop.Label()), Camera.Camera);
            }
        }

        private void Update()
        {
            // Each trigger restarts the replay from the first room, stopping any replay still
            // running so two never overlap.
            if (!_revealReplayAction.SafeIsTriggerred())
                return;
            
            CoroutineHelper.SafeStopIfRunning(_revealReplayRoutine);
            _revealReplayRoutine = CoroutineHelper.StartCoroutine(ReplayRevealAllRooms());
        }

        /// <summary>
        /// Clear(true) releases the load handles and destroys the room objects under the grid.
        /// </summary>
        private void OnDestroy() => Clear(true);

        internal IEnumerator PrepareFirstRoom() => PrepareFirstRoom(null);

        /// <summary>
        /// Prepares the first room from the mission when entry is null, or from a saved path entry.
        /// It then loads the room instance, records it as the first entry and snaps the camera to
        /// the centre of its bounds.
        /// </summary>
        internal IEnumerator PrepareFirstRoom(MissionPathEntry entry)
        {
            if (_firstRoom.IsNull())
            {
                _firstRoom = InstantiateRoom();
            }

            // No saved entry, so SetupRooms takes the mission's first room id and pool. It does
            // this only while no room is revealed yet.
            if (entry == null)
            {
                SetupRooms(out _, out _);
            }
            else
            {
                // Saved entry: its room and pool are reused so the rebuilt chain matches the save.
                // Direction falls back to Down without a mission.
                var dir = Mission?.Direction ?? EDirection.Down;
                _firstRoom.SetRoomId(entry.roomId, entry.poolId, dir);
                _latestPoolId = entry.poolId;
            }

            yield return _firstRoom.PrepareRoomInstance();

            SetLatestRoom(_firstRoom);
            // A null origin adds no transition to any earlier entry.
            RevealRoom(_firstRoom, _latestPoolId, null, EDirection.Down, null);
            yield return _firstRoom.PrepareNeighbourRooms(Graph);
            
            // The view stays blocked until AfterRevealRoom unblocks it.
            _view.Block(true);
            var firstBounds = _firstRoom.RoomInstance.GetBounds();
            // BoundsInt sizes halve with integer division. Bounds at (2,4) with size (10,7) halve
            // to (5,3), giving centre cell (7,7). The camera's own Z is kept, so only X and Y
            // move.
            var position = firstBounds.position + firstBounds.size / 2;
            var finalPosition = _grid.GetCellCenterWorld(position).SetZ(_camera.transform.position.z);
            _camera.FocusImmediate(finalPosition);
            // The first room is shown at full opacity immediately here, without waiting for a
            // reveal animation.
            _firstRoom.RoomInstance.SetAlpha(1);
        }

        /// <summary>
        /// Full setup: preload every mission room, prepare the first room if none was revealed yet,
        /// have the factory build the graph from it with restore off, then play the first room's
        /// reveal and prepare its neighbours.
        /// </summary>
        internal IEnumerator ComputeGraph(TacticMapFlowManager flow)
        {
            yield return PreloadRooms();
            if (_latestRevealedRoom == null)
            {
                yield return PrepareFirstRoom();
            }

            var mission = Mission;
            var dir = mission.IsNotNull() ? mission.Direction : EDirection.Down;
            _camera.Init(_firstRoom, this, dir);

            yield return _factory.Compute(flow, this, _grid, _firstRoom, false);
            // Read back only after the factory's Compute coroutine has finished.
            _computedGraph = _factory.ComputedGraph;
            _camera.ResetBounds();
            yield return _firstRoom.Reveal(EDirection.Down, false, _targetFeedback);
            yield return _firstRoom.PrepareNeighbourRooms(_computedGraph);
        }

        internal void RemoveRoom(TacticMapRoom room, bool destroy, CanReviveComputer canRevive)
        {
            // Null rooms are ignored. Otherwise the room leaves both the graph and the context,
            // and destroy also removes its GameObject.
            if (room.IsNull())
                return;

            _computedGraph.RemoveRoom(room, canRevive);
            RoomsContext.Remove(room);

            if (destroy)
            {
                room.DestroyGO();
            }
        }

        /// <summary>
        /// Returns to an uninitialised state. Load handles are always released. The first room is
        /// cleared and every TacticMapRoom under the grid destroyed only when destroyRooms is set.
        /// </summary>
        internal void Clear(bool destroyRooms)
        {
            _computedGraph?.Clear();
            _computedGraph = null;
            if (destroyRooms)
                _firstRoom.Safe()?.Clear();

            _firstRoom = null;
            _latestRevealedRoom = null;
            RoomsContext.Clear();
            _latestPoolId = null;

            foreach (var roomLoadOperation in _roomLoadOperations)
            {
                Addressables.Release(roomLoadOperation);
            }

            // Emptying the list after releasing means a second Clear does not release the same
            // handles again.
            _roomLoadOperations.Clear();

            if (destroyRooms)
            {
                // Rooms are found as children of the grid, where InstantiateRoom places every room
                // it creates.
                using (MonoBehaviourExtensions.PoolComponentsInChildren<TacticMapRoom>(_grid, true, out var rooms))
                {
                    foreach (var room in rooms)
                    {
                        room.SafeDestroyGO();
                    }
                }
            }
        }

        /// <summary>
        /// Mission-driven reveal. SetupRooms chooses the origin and creates the next room as
        /// latest.NextRoom. The new room is then connected, focused, revealed and recorded against
        /// that origin.
        /// </summary>
        internal IEnumerator RevealAndConnectNextRoom()
        {
            SetupRooms(out var from, out var latest);

            // Waits one frame between creating the next room and connecting it.
            yield return null;

            var room = latest.NextRoom;
            var direction = room.NextRoomDirection;
            yield return ConnectRoom(room, direction, latest, false);

            _camera.BeforeReveal(room);
            yield return _camera.FocusRoomRoutine(room);
            yield return room.Reveal(direction, false, _targetFeedback);

            RevealRoom(room, _latestPoolId, from, direction, latest);

            yield return room.PrepareNeighbourRooms(Graph);
            
            yield return new RentetorWaitForSeconds(_roomRevealPeekDuration);
        }

        /// <summary>
        /// Gathers every recorded entry whose remaining transitions include the requested
        /// direction. It reveals from the first candidate whose mission lookup resolves to that
        /// same direction, and does nothing if no candidate matches.
        /// </summary>
        internal IEnumerator RevealAndConnectNextRoom(EDirection direction)
        {
            var mission = Mission;
            using (PoolableList<MissionPathEntry>.Pool(out var candidates))
            {
                using (PoolableList<EDirection>.Pool(out var available))
                {
                    foreach (var entry in RoomsContext.Rooms)
                    {
                        // The list is reused for each entry, so it is cleared first to keep one
                        // entry's directions out of the next.
                        available.Clear();
                        mission?.FillRemainingTransitionDirections(entry, available);
                        if (available.Contains(direction))
                        {
                            candidates.Add(entry);
                        }
                    }
                }

                foreach (var from in candidates)
                {
                    var nextRoomId = mission.NextRoomId(from.roomId, from.poolId, direction, out var realDirection, out var nextPool);
                    // The mission may resolve a different direction than the one asked for. Only
                    // an exact match is accepted.
                    if (realDirection == direction)
                    {
                        yield return RevealInDirection(from, direction, nextRoomId, nextPool);
                        yield break;
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup for one given room. It returns a null enumerator when the room has no
        /// recorded entry or the mission resolves another direction.
        /// </summary>
        internal IEnumerator RevealAndConnectNextRoom(TacticMapRoom from, EDirection direction)
        {
            if (!RoomsContext.Entries.TryGetValue(from, out var entry))
                return null;

            var nextRoomId = Mission.NextRoomId(entry.roomId, entry.poolId, direction, out var realDirection, out var nextPoolId);

            return realDirection != direction ? null : RevealInDirection(entry, direction, nextRoomId, nextPoolId);
        }

        /// <summary>
        /// Attaches the named room to the first room under the latest pool id, with the drop
        /// animation and no instant reveal.
        /// </summary>
        internal IEnumerator RevealAndConnect(string nextRoomId, EDirection direction)
        {
            return RevealAndConnect(_firstRoom, _latestPoolId, nextRoomId, direction, true, false);
        }
        
        /// <summary>
        /// Reveals an explicitly named room next to from. The global ForceInstantReveal flag
        /// overrides both options, skipping the camera focus, the drop and the final pause.
        /// </summary>
        internal IEnumerator RevealAndConnect(TacticMapRoom from, string froomPoolId, string nextRoomId, EDirection direction, bool dropTilemaps, bool instant)
        {
            if (TacticMapRoom.ForceInstantReveal)
            {
                dropTilemaps = false;
                instant = true;
            }
            
            var room = InstantiateRoom();
            // The new room itself gets no pool id. The recorded entry takes froomPoolId.
            room.SetRoomId(nextRoomId, null, direction);

            yield return null;

            yield return ConnectRoom(room, direction, from, false);

            _camera.BeforeReveal(room);

            if (dropTilemaps)
            {
                yield return _camera.FocusRoomRoutine(room);
            }

            yield return room.Reveal(direction, false, _targetFeedback, dontDropTilemaps: !dropTilemaps, instant: instant);

            // If from has no recorded entry, revealedFrom stays null and no transition is added to
            // an origin entry.
            RoomsContext.Entries.TryGetValue(from, out var revealedFrom);
            
            RevealRoom(room, froomPoolId, revealedFrom, direction, from);

            yield return room.PrepareNeighbourRooms(Graph);
            
            if (dropTilemaps)
            {
                yield return new RentetorWaitForSeconds(_roomRevealPeekDuration);
            }
        }

        internal IEnumerator AfterRevealRoom(bool resetCamera = true)
        {
            // Unblocks the view. The camera's post-reveal step runs only once more than the first
            // room is revealed.
            _view.Block(false);
            if (RevealedRooms.Count > 1)
            {
                _camera.AfterReveal(resetCamera);
            }

            yield break;
        }

        internal IEnumerator InitLatestRoomUnits()
        {
            // Returns a null enumerator when the last revealed room is null.
            var room = RevealedRooms.Last();

            return room == null ? null : room.InitUnits();
        }

        internal bool HasNextRoomDirection(TacticMapRoom room, EDirection requestedDirection, out EDirection direction)
        {
            // Down serves as the "no next room" value. Without a mission, or when the mission
            // resolves to Down, this returns false. A request for Left that resolves to Right
            // returns true with Right.
            direction = EDirection.Down;

            Mission?.NextRoomId(room.Id, room.PoolId, requestedDirection, out direction, out _);

            return direction != EDirection.Down;
        }

        /// <summary>
        /// Coroutine form: the loaded Room component is written into the shared wrapper, and the
        /// handle is kept for Clear.
        /// </summary>
        internal IEnumerator GetRoomPrefabAsync(string roomId, PoolableWrapper<Room> room)
        {
            var roomLoadOperation = Addressables.LoadAssetAsync<GameObject>(roomId);
            _roomLoadOperations.Add(roomLoadOperation);
            
            yield return roomLoadOperation;

            room.value = roomLoadOperation.Result.GetComponent<Room>();
        }

        /// <summary>
        /// Blocking form of the same load. WaitForCompletion stalls until the prefab is ready, and
        /// the handle is tracked the same way.
        /// </summary>
        internal Room GetRoomPrefab(string roomId)
        {
            var roomLoadOperation = Addressables.LoadAssetAsync<GameObject>(roomId);
            _roomLoadOperations.Add(roomLoadOperation);
            var result = roomLoadOperation.WaitForCompletion();

            return result.GetComponent<Room>();
        }

        /// <summary>
        /// Merges the bounds of all revealed rooms, then passes the negated BoundsOffset of the
        /// first room to Offset. With no rooms revealed it returns default bounds.
        /// </summary>
        internal BoundsInt GetBounds()
        {
            if (RevealedRooms.Count == 0)
            {
                return default;
            }

            var room0 = RevealedRooms[0];
            var diff = -room0.BoundsOffset;
            var size = room0.GetBounds();

            for (int i = 1, iMax = RevealedRooms.Count; i < iMax; i++)
            {
                var r = RevealedRooms[i];
                var bounds = r.GetBounds();
                size = size.Merge(bounds);
            }

            size = size.Offset(diff);

            return size;
        }

        /// <summary>
        /// Returns -1 for a room with no recorded entry.
        /// </summary>
        internal int GetTurnOfReveal(TacticMapRoom room)
        {
            if (!RoomsContext.Entries.TryGetValue(room, out var entry))
                return -1;

            return entry.turnOfReveal;
        }

        internal void SetTurn(int currentTurn)
        {
            CurrentTurn = currentTurn;
        }

        /// <summary>
        /// Rebuilds the map from a saved path. The context is cleared, entries[0] rebuilds the
        /// first room and the graph, then each later entry is reattached in saved order before the
        /// rooms are preloaded. Order matters because each entry names its origin by index.
        /// </summary>
        public IEnumerator Restore(TacticMapFlowManager flow, List<MissionPathEntry> entries)
        {
            RoomsContext.Clear();
            if (entries.IsNullOrEmpty())
            {
                yield break;
            }

            yield return RestoreFirstRoom(flow, entries);

            for (int i = 1, length = entries.Count; i < length; i++)
            {
                var entry = entries[i];
                yield return RestoreRoom(entry, entries);
            }

            yield return PreloadRooms();
        }

        
        /// <summary>
        /// Reveals all recorded rooms together. The camera focuses on the last revealed room and
        /// every room reveal starts in parallel. One frame later, living agents and vehicles are
        /// shown. After all reveals finish there is a pause, then AfterRevealRoom.
        /// </summary>
        public IEnumerator RevealAll(bool dropTilemaps)
        {
            _camera.BeforeReveal(RevealedRooms.Last());
            yield return _camera.FocusRoomRoutine(RevealedRooms.Last());

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var reveals))
            {
                for (int i = 0, iMax = RoomsContext.Rooms.Count; i < iMax; i++)
                {
                    var entry = RoomsContext.Rooms[i];
                    var room = RoomsContext.GetRoom(entry);
                        
                    // Entries whose room cannot be resolved from the context are skipped.
                    if (room.IsNotNull())
                        CoroutineHelper.StartAndAddRoutine(room.Reveal(entry.direction, true, _targetFeedback, dontDropTilemaps: !dropTilemaps), reveals);
                }

                yield return null;

                foreach (var character in Graph.Agents)
                {
                    if (character.Alive)
                        character.Reveal();
                }
                
                foreach (var vehicle in Graph.Vehicles)
                {
                    if (vehicle.Alive)
                        vehicle.Show();
                }

                yield return CoroutineHelper.WaitForRoutines(reveals);
            }
            
            yield return new RentetorWaitForSeconds(_roomRevealPeekDuration);
            
            yield return AfterRevealRoom(true);
        }

        public void SetGraph(TacticMapGraph graph)
        {
            _computedGraph = graph;
        }

        /// <summary>
        /// New rooms are parented under the grid transform, which is where Clear later searches for
        /// them.
        /// </summary>
        private TacticMapRoom InstantiateRoom()
        {
            return Instantiate(_roomPrefab, _grid.transform);
        }

        /// <summary>
        /// Forces the mission to pick all its rooms, then loads each picked prefab one after
        /// another. It does nothing without a mission.
        /// </summary>
        private IEnumerator PreloadRooms()
        {
            var mission = Mission;
            if (mission.IsNull())
                yield break;

            // One wrapper is shared by every load, so each load overwrites the previous value.
            using var wRoom = PoolableWrapper<Room>.Pool();
            using (PoolableList<string>.Pool(out var listInPool))
            {
                mission.ForcePickAllRooms();
                mission.FillPickedRooms(listInPool);

                foreach (var roomId in listInPool)
                {
                    yield return PreloadRoom(roomId, wRoom);
                }
            }
        }

        private IEnumerator PreloadRoom(string roomId, PoolableWrapper<Room> room)
        {
            var roomLoadOperation = Addressables.LoadAssetAsync<GameObject>(roomId);
            _roomLoadOperations.Add(roomLoadOperation);
            
            yield return roomLoadOperation;

            room.value = roomLoadOperation.Result.GetComponent<Room>();
        }

        // exit zone computed for the full map must keep exit zone with no next room
        private void CleanExitZoneNodes(TacticMapRoom latestRoom, EDirection direction)
        {
            // Removes the origin room's exit-zone nodes for the taken direction from the graph's
            // exit zone and clears them on the room. With OneExitPerRoom, the Down side is cleaned
            // whatever direction was taken.
            if (latestRoom.IsNull())
                return;

            if (Mission?.OneExitPerRoom == true)
            {
                direction = EDirection.Down;
            }

            using (PoolableList<Node>.Pool(out var nodesToRemove))
            {
                latestRoom.FillExitZoneNodes(nodesToRemove, direction);
                Graph.ExitZone.RemoveRange(nodesToRemove);
                latestRoom.ClearExitZones(direction);
            }
        }

        private void CleanNewRoomExitZoneNodes(TacticMapRoom nextRoom, EDirection direction)
        {
            // Same clean-up for the newly attached room, using its alternate exit set (the true
            // flag). ConnectRoom passes the reversed direction, so this is the side facing back
            // toward its origin.
            using (PoolableList<Node>.Pool(out var nodesToRemove))
            {
                nextRoom.FillExitZoneNodes(nodesToRemove, direction, true);
                Graph.ExitZone.RemoveRange(nodesToRemove);
                nextRoom.ClearExitZones(direction, true);
            }
        }

        /// <summary>
        /// Rebuilds the first room from entries[0] and loads its instance if that is still missing.
        /// The factory then builds the graph with the restore flag on, and only afterwards is the
        /// camera initialised.
        /// </summary>
        private IEnumerator RestoreFirstRoom(TacticMapFlowManager flow, List<MissionPathEntry> entries)
        {
            var first = entries[0];
            yield return PrepareFirstRoom(first);

            var dir = Mission?.Direction ?? EDirection.Down;
            if (_firstRoom.RoomInstance.IsNull())
                yield return _firstRoom.PrepareRoomInstance();
            
            _view.Block(true);

            yield return _factory.Compute(flow, this, _grid, _firstRoom, true);
            _computedGraph = _factory.ComputedGraph;
            _camera.Init(_firstRoom, this, dir);
        }

        private IEnumerator RestoreRoom(MissionPathEntry entry, List<MissionPathEntry> allEntries)
        {
            // The entry's revealedFromRoomIndex picks the origin room from RevealedRooms.
            GetRoomToRestoreFrom(entry, allEntries, out var fromRoom);

            var direction = entry.direction;
            _latestPoolId = entry.poolId;

            CleanExitZoneNodes(fromRoom, direction);
            // With an origin room, the saved room is instantiated, linked, connected in restore
            // mode and added to the context. Without one, the factory rebuilds it as a disjointed
            // room at its saved offset.
            if (fromRoom.IsNotNull())
            {
                var nextRoom = InstantiateRoom();
                nextRoom.SetRoomId(entry.roomId, entry.poolId, direction);
                fromRoom!.SetNextRoom(nextRoom, direction);

                yield return ConnectRoom(nextRoom, direction, fromRoom, true);

                RoomsContext.Add(nextRoom, entry, fromRoom);
                yield return nextRoom.PrepareNeighbourRooms(Graph);
            }
            else
            {
                yield return _factory.ComputeDisjointedRoom(_computedGraph, entry.roomId, entry.disjointedOffset, false, true);
            }
        }

        private MissionPathEntry GetRoomToRestoreFrom(MissionPathEntry to, List<MissionPathEntry> entries,
            out TacticMapRoom fromRoom)
        {
            // Entry and room both come from the same index, so saved indices must follow the order
            // of RevealedRooms.
            var fromEntry = entries.SafeGetWithDefault(to.revealedFromRoomIndex);
            fromRoom = RevealedRooms.SafeGetWithDefault(to.revealedFromRoomIndex);
            return fromEntry;
        }

        /// <summary>
        /// Both outputs stay null without a mission or without a room to transition from. Before
        /// any room is revealed, this only gives the first room its mission id and pool.
        /// </summary>
        private void SetupRooms(out MissionPathEntry from, out TacticMapRoom latestRoom)
        {
            from = null;
            latestRoom = null;
            var mission = Mission;
            if (mission == null)
            {
                return;
            }

            if (RevealedRooms.IsNullOrEmpty())
            {
                var dir = mission.Direction;
                var firstRoomId = mission.GetFirstRoomId(out _latestPoolId);
                _firstRoom.SetRoomId(firstRoomId, _latestPoolId, dir);

                return;
            }

            // Completion is not required here, and this call may reset the origin room's next
            // direction.
            if (!GetRoomToTransitionFrom(false, out from, out latestRoom))
                return;

            var latestDirection = latestRoom.NextRoomDirection;
            // The mission returns the resolved direction and pool. That direction, not the
            // requested one, is used for cleaning and linking.
            var nextRoomId = mission.NextRoomId(latestRoom.Id, from.poolId, latestDirection, out var direction, out var poolId);
            // An empty id means there is no next room, so nothing is created or linked.
            if (nextRoomId.IsNullOrEmpty())
            {
                return;
            }

            _latestPoolId = poolId;

            CleanExitZoneNodes(latestRoom, direction);
            var nextRoom = InstantiateRoom();
            nextRoom.SetRoomId(nextRoomId, poolId, direction);
            latestRoom.SetNextRoom(nextRoom, direction);
        }

        private void SetLatestRoom(TacticMapRoom room)
        {
            _latestRevealedRoom = room;
        }

        /// <summary>
        /// Adds a transition to the origin entry when there is one, then records a new entry with
        /// the origin's index and the current turn, linked to latest in the context.
        /// </summary>
        private void RevealRoom(TacticMapRoom room, string poolId, MissionPathEntry from, EDirection direction, TacticMapRoom latest)
        {
            from?.AddTransition(direction, poolId);
            var fromIndex = RoomsContext.Rooms.IndexOf(from);
            var entry = new MissionPathEntry(room.Id, poolId, direction, CurrentTurn, false, fromIndex);
            
            RoomsContext.Add(room, entry, latest);
        }

        /// <summary>
        /// The mission lists entries that still lead somewhere, and each is matched to a revealed
        /// room by id. The break leaves only the inner loop, so the last matching entry wins.
        /// </summary>
        private bool GetRoomToTransitionFrom(bool requiresRoomToBeCompleted, out MissionPathEntry from, out TacticMapRoom room)
        {
            using var _0 = PoolableList<MissionPathEntry>.Pool(out var missionRoom);
            using var _1 = PoolableList<EDirection>.Pool(out var available);
            Mission?.HasNextRoom(RoomsContext.Rooms, missionRoom);
            var roomIsComplete = false;
            from = null;
            room = null;
            foreach (var entry in missionRoom)
            {
                foreach (var r in RevealedRooms)
                {
                    if (r.Id == entry.roomId)
                    {
                        if (r.IsComplete() || !requiresRoomToBeCompleted)
                        {
                            roomIsComplete = true;
                            from = entry;
                            room = r;
                            break;
                        }
                    }
                }
            }

            if (!roomIsComplete)
                return false;

            // When the origin already used the room's current exit direction, the room's link is
            // reset. It gets no next room and the first remaining direction, or Down if none
            // remain.
            if (!requiresRoomToBeCompleted && from.HasTransition(room.NextRoomDirection))
            {
                Mission?.FillRemainingTransitionDirections(from, available);
                var newDirection = available.IsNullOrEmpty() ? EDirection.Down : available[0];
                room.SetNextRoom(null, newDirection);
            }

            return roomIsComplete;
        }

        /// <summary>
        /// Places room beside latest and joins it to the graph. The two rooms are only adjacent
        /// through this offset, not through any shared cells.
        /// </summary>
        private IEnumerator ConnectRoom(TacticMapRoom room, EDirection direction, TacticMapRoom latest, bool restore)
        {
            yield return room.PrepareRoomInstance();
            
            _view.Block(true);

            var latestSize = latest.RoomInstance.GetSize();
            // The offset depends on latest's size and the direction and is added to latest's
            // BoundsOffset, so rooms chain outward from the first room.
            var offset = TilemapGraphComputer.GetOffset(latestSize, direction);
            var boundsOffset = latest.BoundsOffset + new Vector3Int(offset.x, offset.y);
            room.SetBoundsOffset(boundsOffset);

            yield return null;

            yield return _factory.ConnectRoom(_grid, Graph, latest, room, direction, restore);
            // latest's exit in this direction is unlocked only after the factory has joined the
            // two rooms.
            latest.UnlockNextRoom(direction);

            CleanNewRoomExitZoneNodes(room, direction.Reverse());

            // The new room becomes the end of the chain for HasNextRoom and later reveals.
            SetLatestRoom(room);
        }

        /// <summary>
        /// Reveals from an explicit entry: clean the origin's exit nodes, create and connect the
        /// next room, focus and reveal it, record it against the entry, prepare its neighbours,
        /// then pause.
        /// </summary>
        private IEnumerator RevealInDirection(MissionPathEntry entry, EDirection direction, string nextRoomId,
            string nextPool)
        {
            var fromRoom = RoomsContext.GetRoom(entry);
            CleanExitZoneNodes(fromRoom, direction);

            var nextRoom = InstantiateRoom();
            nextRoom.SetRoomId(nextRoomId, nextPool, direction);

            yield return ConnectRoom(nextRoom, direction, fromRoom, false);

            _camera.BeforeReveal(nextRoom);
            yield return _camera.FocusRoomRoutine(nextRoom);
            yield return nextRoom.Reveal(direction, false, _targetFeedback);

            RevealRoom(nextRoom, nextPool, entry, direction, fromRoom);

            yield return nextRoom.PrepareNeighbourRooms(Graph);
            
            yield return new RentetorWaitForSeconds(_roomRevealPeekDuration);
        }
        
        /// <summary>
        /// Replays reveal animations along the NextRoom chain from the first room, stopping at the
        /// first link without a room instance. The handle is cleared once the chain is done.
        /// </summary>
        private IEnumerator ReplayRevealAllRooms()
        {
            yield return _firstRoom.Reveal(EDirection.Down, true, _targetFeedback);
            var current = _firstRoom;

            while (current.NextRoom?.RoomInstance != null)
            {
                yield return current.NextRoom.Reveal(current.NextRoomDirection, true, _targetFeedback);
                current = current.NextRoom;
            }
            
            _revealReplayRoutine = null;
        }
    }
}
