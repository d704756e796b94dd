/*
 * Creates prisoner objects on the tactic map, either fresh from a room's spawn points or rebuilt
 * from saved PrisonerData. Each one is recorded in a room, in the graph and in the shared
 * _prisonerList asset. SpawnRoomPrisoners runs the cadet pass first and then the POW pass over the
 * same spawn list, and the sheet table decides which group each spawn belongs to. Cadets appear
 * only when no objectives context is loaded or a rescue objective type is present. The optional
 * spawn computer caps how many POWs appear and may stop them.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = nameof(PrisonerFactory), menuName = "ValleLia/TacticMap/Prisoners/PrisonerFactory")]
    internal class PrisonerFactory : ScriptableObject
    {
        [SerializeField] PrisonerSheetsTable _table = null;
        [SerializeField] PrisonerSheet _defaultSheet = null;
        [SerializeField] AssetReferenceGameObject _prisonerPrefabRef = null;
        /// <summary>
        /// Objective types that allow cadet spawning; any one of them present in the objectives
        /// context is enough (see CanSpawnCadets).
        /// </summary>
        [SerializeField] List<MissionObjectiveType> _rescueCadets = null;
        [SerializeField] ObjectivesContextReference _objectivesContext = null;
        [SerializeField] PrisonerInstanceList _prisonerList = null;
        /// <summary>
        /// Optional: when it is null, every POW spawn point in a room is used and NoSpawns is never
        /// sent.
        /// </summary>
        [SerializeField] PrisonerSpawnComputer _computer = null;

        internal void Prepare()
        {
            // Only empties the shared list asset; prisoner objects already in the scene are left
            // as they are.
            _prisonerList.Clear();  
        }

        internal IEnumerator SpawnRoomPrisoners(
            TacticMapGraph graph, TacticMapRoom room, TacticMapFactory factory)
        {
            // Both passes receive this same list and each filters it by the table's POW flag, so
            // any given spawn is considered by only one pass.
            List<PrisonerSpawn> spawnPoints = room.RoomInstance.GetPrisonerSpawnPoints(graph.RoomSeeds);
            yield return SpawnCadets(factory, graph, room, spawnPoints);
            yield return SpawnPOWs(factory, graph, room, spawnPoints);
        }

        internal IEnumerator RestorePrisoner(TacticMapGraph graph, PrisonerData data)
        {
            // When the table lookup yields no sheet for the saved id, _defaultSheet is used
            // instead.
            PrisonerSheet sheet = _table.GetSheet(data.prisonerSheetId).Safe() ?? _defaultSheet;
            // Spawn Prefab
            var prefabInstantiateOperation = Addressables.InstantiateAsync(_prisonerPrefabRef);
            yield return prefabInstantiateOperation;
            PrisonerInstance prisoner = prefabInstantiateOperation.Result.GetComponent<PrisonerInstance>();
            // The prisoner takes the instantiate handle so it can release its Addressables
            // instance when destroyed.
            prisoner.SetPrefabInstantiateOperation(prefabInstantiateOperation);
            yield return prisoner.Init(sheet);
            // Restore must follow Init, because Init resets Rescued to false and hides the view;
            // the reverse order would wipe the restored state.
            prisoner.Restore(graph, data);
            // Add to graph and register in room
            graph.TilemapGraph.RevealedRooms.SafeGet(0)?.AddPrisoner(prisoner);
            graph.AddPrisoner(prisoner);
            _prisonerList.Add(prisoner);
        }

        private PoolableDictionary<Node, PrisonerSheet> Pool(
            TacticMapGraph graph, List<PrisonerSpawn> spawns, bool pow, 
            out Dictionary<Node, PrisonerSheet> cadets)
        {
            // The returned handle must be disposed, as callers do with using, to give the
            // dictionary back to its pool; the dictionary is valid only until then.
            PoolableDictionary<Node, PrisonerSheet> poolable = PoolableDictionary<Node, PrisonerSheet>.Pool(out cadets);
            foreach (PrisonerSpawn spawn in spawns)
            {
                // Keeps only spawns whose POW flag matches the pass: pow false selects cadets, pow
                // true selects POWs.
                if (pow != _table.IsPOW(spawn.sheet))
                {
                    continue;
                }
                Node cadetNode = graph.GetNode(spawn.position, spawn.isOdd);
                if (cadetNode == null)
                {
                    Debug.LogError("Could not find a node for prisoner");
                    continue;
                }
                // Keyed by node, so two spawns on the same node keep only the later sheet and
                // produce one prisoner.
                cadets[cadetNode] = spawn.sheet;
            }
            return poolable;
        }

        private bool CanSpawnCadets()
        {
            // With no objectives context object, cadets are always allowed; otherwise at least one
            // objective must match a type in _rescueCadets.
            return _objectivesContext.Object == null 
                || _objectivesContext.Object.HasAnyObjectiveOfType(_rescueCadets);
        }

        private IEnumerator SpawnCadets(TacticMapFactory factory, TacticMapGraph graph, TacticMapRoom room,
            List<PrisonerSpawn> spawns)
        {
            if (!CanSpawnCadets())
            {
                yield break;
            }
            // The pooled dictionary stays borrowed across every yield until the loop ends or the
            // iterator is disposed.
            using (Pool(graph, spawns, false, out Dictionary<Node, PrisonerSheet> cadets))
            {
                foreach (var kv in cadets)
                {
                    yield return Spawn(graph, room, kv.Key, kv.Value, factory);
                }
            }
        }

        private PoolableList<PrisonerSpawn> PoolPOWs(List<PrisonerSpawn> spawns,
            out List<PrisonerSpawn> cadets)
        {
            PoolableList<PrisonerSpawn> poolable = PoolableList<PrisonerSpawn>.Pool(out cadets);
            foreach (PrisonerSpawn spawn in spawns)
            {
                if (!_table.IsPOW(spawn.sheet))
                {
                    continue;
                }
                cadets.Add(spawn);
            }
            return poolable;
        }

        private IEnumerator SpawnPOWs(TacticMapFactory factory, TacticMapGraph graph, TacticMapRoom room,
            List<PrisonerSpawn> spawns)
        {
            using (Pool(graph, spawns, true, out Dictionary<Node, PrisonerSheet> nodes))
            using (nodes.Keys.Pool(out List<Node> options))
            {
                // Example: 5 POW nodes in the room and a computer allowing 2 more gives max 2;
                // without a computer max is 5; with 0 nodes the pass ends here.
                int max = MaxPOWs(graph, options.Count);
                if (max <= 0)
                {
                    yield break;
                }
                List<Node> chosen = null;
                // chosen receives at most max nodes drawn by PoolRandoms from options and goes
                // back to its pool when this block ends.
                using (options.PoolRandoms(max, ref chosen))
                {
                    int spawned = 0;
                    foreach (Node node in chosen)
                    {
                        // Checked again before each spawn, after the previous prisoner has been
                        // added to the graph, not once for the whole room.
                        if (!CanSpawnPOW(graph))
                        {
                            continue;
                        }
                        spawned++;
                        yield return Spawn(graph, room, node, nodes[node], factory);
                    }
                    // Reached when max was positive but CanSpawnPOW refused every chosen node; the
                    // early exit above skips this notice.
                    if (spawned <= 0 && _computer.IsNotNull())
                    {
                        _computer.NoSpawns(graph);
                    }
                }
            }
        }

        private int MaxPOWs(TacticMapGraph graph, int spawnsInRoom)
        {
            if (_computer.IsNull())
            {
                return spawnsInRoom;
            }
            return Mathf.Min(_computer.MaxRemainingPOWs(graph), spawnsInRoom);
        }

        private bool CanSpawnPOW(TacticMapGraph graph)
        {
            if (_computer.IsNull())
            {
                return true;
            }
            return _computer.CanSpawnPOW(graph);
        }

        /// <summary> Spawn of a prisoner. </summary>
        private IEnumerator Spawn(TacticMapGraph graph, TacticMapRoom room, Node node, PrisonerSheet sheet,
            TacticMapFactory factory)
        {
            // Spawn Prefab
            var prefabInstantiateOperation = Addressables.InstantiateAsync(_prisonerPrefabRef);
            yield return prefabInstantiateOperation;
            PrisonerInstance prisoner = prefabInstantiateOperation.Result.GetComponent<PrisonerInstance>();
            prisoner.SetPrefabInstantiateOperation(prefabInstantiateOperation);
            // Init and Set at location
            yield return prisoner.Init(sheet);
            // The prisoner is placed and registered only after Init has finished loading its
            // animations.
            prisoner.SetNode(node);
            // Add to graph and register in room
            room.AddPrisoner(prisoner);
            graph.AddPrisoner(prisoner);
            _prisonerList.Add(prisoner);
            // Summon tile by key
            AsyncOperationHandle<MsTile> loadOperation = Addressables.LoadAssetAsync<MsTile>(sheet.TileKey);
            // The tile load blocks until done, unlike the prefab, which is awaited by yielding.
            loadOperation.WaitForCompletion();
            MsTile tile = loadOperation.Result;
            // Spawn Prop
            Prop prop = new Prop(node, room);
            prop.SetTile(tile);
            PrisonerProp prisonerModule = new PrisonerProp();
            prop.AddModule(prisonerModule);
            factory.AddProp(graph, prop);
            Addressables.Release(loadOperation);            
        }
    }
}
