using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Difficulty;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Gerencia a estrutura lógica do mapa tático, incluindo salas (TacticRooms)
    /// e nodos de navegação (NavigationGraph).
    /// </summary>
    public partial class TacticMapGraph
    {
        private Grid _grid;
        public Grid Grid => _grid;

        public int EnemiesSpawnSeed { get; private set; }
        public int CampaignCompletionCount { get; private set; }
        public int RegionsWonInRunCount { get; private set; }
        public RoomSeedsConfig RoomSeeds { get; private set; }

        private ExtendGraphContext _extendedGraph;
        /// <summary>
        /// Lazily created. Reading it is enough to allocate the context.
        /// </summary>
        public ExtendGraphContext ExtendGraph => _extendedGraph ??= new();
        public TacticMapFlowManager Flow { get; set; }
        public RevealedRoomsContext RevealedRoomsContext => TilemapGraph?.RoomsContext;
        public int RoomsWithoutPowSpawn { get; set; }
        public CharacterInstance LastTarget { get; set; } = null;
        public TilemapGraph TilemapGraph { get; private set; }
        internal Room FirstRoom { get; private set; }
        internal DijkstraGraph NavigationGraph { get; private set; }

        #region Getters

        private List<CharacterInstance> _agents;
        internal List<CharacterInstance> Agents => _agents ??= new(50);
        private List<VehicleInstance> _vehicles;
        internal List<VehicleInstance> Vehicles => _vehicles ??= new(10);
        private List<DelayedVehicleInvocation> _delayedVehicles;
        internal List<DelayedVehicleInvocation> DelayedVehicles => _delayedVehicles ??= new();
        private List<PrisonerInstance> _prisoners;
        internal List<PrisonerInstance> Prisoners => _prisoners ??= new(10);
        private List<MinerInstance> _miners;
        internal List<MinerInstance> Miners => _miners ??= new(10);
        private List<Node> _exitZone;
        internal List<Node> ExitZone => _exitZone ??= new(10);
        internal BossInstance Boss { get; private set; }

        private HashSet<Prop> _activeProps;
        internal HashSet<Prop> Props => _activeProps ??= new();
        private HashSet<Prop> _allProps;
        internal HashSet<Prop> AllProps => _allProps ??= new();

        private List<SpecialSpawn> _allspecialSpawn;
        internal List<SpecialSpawn> AllSpecialSpawns => _allspecialSpawn ??= new(10);
        
        /// <summary>
        /// Nodes, Edges, NodesList and NodesHash all throw NullReferenceException while
        /// NavigationGraph is unset, for example right after the TilemapGraph constructor and
        /// before ComputeDijkstra finishes.
        /// </summary>
        internal IReadOnlyList<Node> Nodes => NavigationGraph.NodesList;
        internal List<Edge> Edges => NavigationGraph.Edges;
        
        private TacticMapHistory _history;
        internal TacticMapHistory History => _history ??= new();

        internal List<Node> NodesList => NavigationGraph.NodesList;
        internal HashSet<Node> NodesHash => NavigationGraph.Hashset;
        
        private Action _onPropsUpdatedCallback, _onPropsDeactivatedCallback;
        private Action OnPropsDeactivatedCallback => _onPropsDeactivatedCallback ??= CleanDeactivatedProps;

        private Dictionary<Node, SSorting> _sortingNoCosmectic;
        private Dictionary<Node, SSorting> _sortingIncludeCosmectic;
        internal Dictionary<Node, SSorting> SortingNoCosmectic => _sortingNoCosmectic ??= new(1000);
        internal Dictionary<Node, SSorting> SortingIncludeCosmectic => _sortingIncludeCosmectic ??= new(1000);

        private static List<ElevInfo> _getElevationsCache;
        private static List<ElevInfo> GetElevationsCache => _getElevationsCache ??= new(5);

        #endregion Getters
        #region Constructors / Init

        /// <summary>
        /// Cria um grafo tático a partir de um TilemapGraph.
        /// </summary>
        internal TacticMapGraph(TilemapGraph tilemapGraph, Room room, Grid grid)
        {
            TilemapGraph = tilemapGraph;
            FirstRoom = room;
            _grid = grid;
            // Subscribes to prop deactivation. Clear unsubscribes, so the subscription
            // lasts until the map is cleared. The DijkstraGraph constructor never
            // subscribes.
            Prop.RegisterDeactivatedCallback(OnPropsDeactivatedCallback, true);
        }

        /// <summary>
        /// Cria um grafo tático diretamente a partir de um DijkstraGraph existente.
        /// </summary>
        public TacticMapGraph(DijkstraGraph dijkstraGraph, Grid grid)
        {
            NavigationGraph = dijkstraGraph;
            _grid = grid;
        }

        /// <summary>
        /// The finalizer runs on the GC thread at an unspecified time, not when the map is cleared.
        /// </summary>
        ~TacticMapGraph()
        {
            Prop.RegisterDeactivatedCallback(OnPropsDeactivatedCallback, false);
        }

        #endregion Constructors / Init
        #region Room compute

        /// <summary>
        /// Calcula o DijkstraGraph para uma sala tática.
        /// </summary>
        internal IEnumerator ComputeDijkstra(TacticMapRoom room)
        {
            AsyncComputeDijkstraGraph computation = new(room, Vector2Int.zero);
            yield return computation;
            NavigationGraph = computation.computedGraph;
        }

        /// <summary>
        /// Conecta um TacticRoom com seu sucessor.
        /// </summary>
        internal AsyncConnectDijkstraGraph ConnectRoom(TacticMapRoom prev, TacticMapRoom neighbour,
            Grid grid, EDirection direction)
        {
            // The reveal is recorded before the asynchronous connection starts, so history lists
            // the room even if connecting has not finished.
            History.RecordRoomReveal(neighbour.RoomInstance);
            return new(this, prev, neighbour, grid, direction);
        }

        /// <summary>
        /// Remove uma TacticRoom e seus nós associados do grafo.
        /// </summary>
        internal void RemoveRoom(TacticMapRoom room, CanReviveComputer canRevive)
        {
            History.RecordRoomRemoved(room.RoomInstance);
            using (room.PoolNodes(out List<Node> nodesToRemove))
            {
                using (PoolableList<Prop>.Pool(out List<Prop> propsToRemove))
                {
                    using (PoolableList<SpecialSpawn>.Pool(out var roomSpecialSpawns))
                    {
                        // Special spawns of the room are removed from the global list before its
                        // nodes go away.
                        room.RoomInstance.FillSpecialSpawnPoints(roomSpecialSpawns);
                        AllSpecialSpawns.RemoveRange(roomSpecialSpawns);
                        
                        // Props must be collected before the nodes are removed and their edges
                        // cleared, because the lookup depends on the nodes.
                        this.FillPropsContainingAnyNode(nodesToRemove, propsToRemove);
                        NavigationGraph.RemoveNodes(nodesToRemove);
                        foreach (var node in nodesToRemove)
                        {
                            Edges.RemoveRange(node.AllEdges());
                            node.ClearAllEdges();
                            node.Deactivate();
                            // Entities still standing on a removed node are killed. canRevive
                            // decides whether they may be revived.
                            this.KillEntitiesOnNode(node, canRevive);
                        }

                        // Deactivate Props
                        foreach (var prop in propsToRemove)
                        {
                            prop.Deactivate();
                        }

                        // A second sweep drops any edge still touching a removed node. This covers
                        // edges that are not in that node's own AllEdges, for example ones held
                        // only by a neighbour.
                        for (int ii = Edges.Count - 1; ii >= 0; ii--)
                        {
                            if (Edges[ii].ContainsAny(nodesToRemove))
                            {
                                Edges.RemoveAt(ii);
                            }
                        }

                        Props.RemoveRange(propsToRemove);

                        // Virtual holes and extended duplicates are cleared only after nodes and
                        // edges are gone, so they are recomputed against the reduced graph.
                        this.ClearVirtualHoles();

                        this.ClearExtendedDuplicates();

                        // Notifies listeners once and drops the sorting caches after all props are
                        // removed.
                        OnPropsUpdated();
                    }
                }
            }
        }

        #endregion Room compute
        #region Path / Attacks

        /// <summary>
        /// Calcula o caminho mínimo de um personagem até um nó-alvo.
        /// </summary>
        internal PathContext GetPath(CharacterInstance character, Node target, PathFactory pathFactory)
        {
            var path = pathFactory.GetPath(this, character, target);
            // A path the character cannot walk is reset, not discarded, so callers always receive
            // the context object.
            if (!character.CanWalk(path))
            {
                path.Reset();
            }
            return path;
        }

        /// <summary>
        /// Executa o processamento posterior ao cálculo do caminho.
        /// </summary>
        internal IEnumerator PostProcess(PathContext path)
        {
            History.Record(path);
            CleanDeactivatedProps();
            // Returns null, so a caller yielding this in a coroutine waits one frame. All work
            // here is synchronous.
            return null;
        }

        /// <summary>
        /// Remove Props desativados do grafo e dispara atualização se necessário.
        /// </summary>
        internal void CleanDeactivatedProps()
        {
            using (PoolableHashSet<Prop>.Pool(out HashSet<Prop> desactivatedProps))
            {
                foreach (var prop in Props)
                {
                    if (!prop.Active)
                    {
                        desactivatedProps.Add(prop);
                    }
                }

                // Deactivated props are collected first and removed afterwards, because Props
                // cannot be modified while it is being enumerated.
                Props.RemoveRange(desactivatedProps);
                if (desactivatedProps.Count > 0)
                {
                    OnPropsUpdated();
                }
            }
        }

        /// <summary>
        /// Obtém a melhor possibilidade de ataque para um alvo específico.
        /// Retorna null se não houver ataque viável.
        /// </summary>
        internal AttackContext GetAttack(CharacterInstance attacker, Node target,
            AttackFactory attackFactory)
        {
            if (attacker == null)
                return null;
            // Usa a melhor intenção de ataque para o alvo desejado
            AttackContext attackContext = attackFactory.GetAttack(this, attacker, attacker.CurrentNode, target);

            // A null context is returned as null. A context the attacker cannot perform is reset
            // and still returned.
            if (attackContext == null || !attacker.CanAttack(attackContext))
            {
                attackContext?.Reset();
            }

            return attackContext;
        }
        
        internal AttackContext CreateAttack(CharacterInstance attacker, Node target, AttackFactory attackFactory)
        {
            if (attacker == null)
                return null;
            // Cria uma possibilidade de ataque para um alvo desejado
            AttackContext attackContext = attackFactory.CreateAttack(this, attacker, attacker.CurrentNode, target);

            if (attackContext == null || !attacker.CanAttack(attackContext))
            {
                attackContext?.Reset();
            }

            return attackContext;
        }

        /// <summary>
        /// Executa o processamento posterior ao cálculo do ataque.
        /// </summary>
        internal void PostProcess(AttackContext attack)
        {
            // Unlike the path overload, props are cleaned before the attack is recorded.
            CleanDeactivatedProps();
            History.Record(attack);
        }
        #endregion Path / Attacks
        #region Setters
        /// <summary>
        /// Registra um personagem no grafo.
        /// </summary>
        internal void AddAgent(CharacterInstance agent)
        {
            // Null agents and agents already in the list are ignored. The vehicle, prisoner and
            // miner lists accept duplicates.
            Agents.AddNotNullNoDuplicate(agent);
        }

        /// <summary>
        /// Registra um veículo no grafo.
        /// </summary>
        internal void AddVehicle(VehicleInstance vehicle)
        {
            Vehicles.Add(vehicle);
        }

        public void RemoveVehicle(VehicleInstance vehicle)
        {
            Vehicles.Remove(vehicle);
        }

        /// <summary>
        /// Registra um veículo invocado no grafo
        /// </summary>
        internal void AddDelayedVehicle(DelayedVehicleInvocation delayedVehicle)
        {
            DelayedVehicles.Add(delayedVehicle);
        }

        /// <summary>
        /// Define o boss na partida
        /// </summary>
        public void SetBoss(BossInstance boss)
        {
            Boss = boss;
        }

        /// <summary>
        /// Registra um prisoneiro no grafo.
        /// </summary>
        internal void AddPrisoner(PrisonerInstance hostage)
        {
            Prisoners.Add(hostage);
        }

        /// <summary>
        /// Registra um mineiro no grafo.
        /// </summary>
        internal void AddMiner(MinerInstance miner)
        {
            Miners.Add(miner);
        }

        /// <summary>
        /// Setta a action envocada para quando um prop se indativar 
        /// </summary>
        internal void RegisterOnPropsChanged(Action action)
        {
            // Removing before adding keeps a repeated registration from invoking the same action
            // twice.
            _onPropsUpdatedCallback -= action;
            _onPropsUpdatedCallback += action;
        }

        /// <summary>
        /// Faz um characterInstance entrar em um vehicle
        /// </summary>
        internal IEnumerator PerformEnterVehicle(CharacterInstance character, VehicleInstance vehicle)
        {
            var origin = character.CurrentNode;
            yield return character.Enter(vehicle, false);
            History.Record(character, vehicle, origin, true);
        }

        /// <summary>
        /// Faz um characterInstance sair de um vehicle
        /// </summary>
        internal IEnumerator PerformExitVehicle(CharacterInstance character, Node destination)
        {
            var vehicle = character.Vehicle;
            yield return character.ExitVehicle(destination);
            History.Record(character, vehicle, destination, false);
        }

        #endregion Setters
        #region Public

        /// <summary>
        /// Set a seed and number of times the map was completed, used for enemies generation. 
        /// </summary>
        /// <param name="enemiesSpawnSeed"></param>
        /// <param name="campaignCompletionCount"></param>
        public void SetUpSpawnParameters(int enemiesSpawnSeed, int campaignCompletionCount, int regionsWonInRun,
            RoomProfileDifficultyTable difficultyTable)
        {
            EnemiesSpawnSeed = enemiesSpawnSeed;
            CampaignCompletionCount = campaignCompletionCount;
            RegionsWonInRunCount = regionsWonInRun;
            // RoomSeeds mirrors the three properties above plus the difficulty table in one
            // bundle, which is rebuilt on each call.
            RoomSeeds = new()
            {
                seed = enemiesSpawnSeed,
                completionCount = campaignCompletionCount,
                regionsWonInRunCount = regionsWonInRun,
                difficultyTable = difficultyTable
            };
        }

        /// <summary>
        /// Registra um novo nó ao grafo de navegação.
        /// </summary>
        public void AddNode(Node node)
        {
            NavigationGraph.AddNode(node);
        }
        
        public void AddNodes(List<Node> nodes)
        {
            NavigationGraph.AddNodes(nodes);
        }

        /// <summary>
        /// Remove um nó do grafo de navegação.
        /// </summary>
        public void RemoveNode(Node node)
        {
            NavigationGraph.RemoveNode(node);
        }
        

        /// <summary>
        /// Retorna o nó mais próximo a uma posição desejada no mundo.
        /// </summary>
        public Node GetNode(Vector3 targetPosition, bool isOdd = true)
        {
            Vector3Int cellPos = _grid.WorldToCell(targetPosition);
            Vector3 cellCenter = _grid.GetCellCenterWorld(cellPos);

            // Procura primeiro os nós elevados cuja posição coincide exatamente ou se arredonda para a célula
            foreach (var node in Nodes)
            {
                Vector3Int nodeCoords = node.Coordinates;
                // Only elevated nodes (z != 0) are matched in this first pass. Ground nodes are
                // resolved by the fallback below.
                if (nodeCoords.z == 0)
                    continue;
                // Exact float equality on the x/y of ElevatedPosition. RoundsUpOrDownToSnappedPos
                // catches the near misses using isOdd.
                if (node.ElevatedPosition.x == cellCenter.x && node.ElevatedPosition.y == cellCenter.y)
                {
                    return node;
                }
                else if (node.RoundsUpOrDownToSnappedPos(cellCenter, isOdd))
                {
                    return node;
                }
            }

            // Fallback: nó no centro da célula, ou o mais próximo entre os nós da célula
            Node best = NavigationGraph.GetNode(cellCenter);
            using (var nodesList = PoolableList<Node>.Pool())
            {
                NavigationGraph.FillNodes(cellCenter, nodesList.List);
                foreach (var node in nodesList.List)
                {
                    if (best == null || Vector3.Distance(node.ElevatedPosition, targetPosition) <
                        Vector3.Distance(best.ElevatedPosition, targetPosition))
                    {
                        best = node;
                    }
                }

                return best;
            }
        }

        /// <summary>
        /// Preenche <paramref name="toFill"/> com os nós mais próximos a uma posição do mundo.
        /// </summary>
        public void FillNodesAtPosition(Vector3 targetPosition, List<Node> toFill, float maxDist = 0.1f)
        {
            NodesList.FillNodesAtPosition(targetPosition, toFill, maxDist);
        }
        
        /// <summary>
        /// Retorna o nó de spawn mais próximo que não esteja ocupado e com a elevação certa.
        /// </summary>
        public Node GetSpawnNode(Vector3 targetPosition, bool isOdd = true, bool allowOccupiedNode = false)
        {
            return GetSpawnNode(NodesList, targetPosition, isOdd, allowOccupiedNode);
        }

        /// <summary>
        /// Retorna o nó de spawn mais próximo que não esteja ocupado e com a elevação certa.
        /// </summary>
        public Node GetSpawnNode(List<Node> graph, Vector3 targetPosition, bool isOdd = true, bool allowOccupiedNode = false)
        {
            using (PoolableList<Node>.Pool(out List<Node> nodesList))
            {
                // The 0.1 search radius effectively limits the candidates to nodes at the target
                // position itself.
                graph.FillNodesAtPosition(targetPosition, nodesList, 0.1f);
                foreach (var node in nodesList)
                {
                    // Keeps only nodes whose elevation parity matches isOdd. Because of operator
                    // precedence this reads as (Elevation % 2 == 1) != isOdd. A negative odd
                    // elevation gives -1, which counts as even.
                    if (node.Elevation() % 2 == 1 != isOdd)
                        continue;
                    if (!allowOccupiedNode && this.IsNodeFree(node) == false)
                        continue;
                    return node;
                }

                // Returns null when no node at the position has the right parity and is free.
                return null;
            }
        }

        /// <summary>
        /// Retorna o nó mais próximo a uma posição desejada no mundo.
        /// </summary>
        public Node GetNodeGroundPosition(Vector3 groundPosition)
        {
            Vector3Int cellPos = _grid.WorldToCell(groundPosition);
            Vector3 cellCenter = _grid.GetCellCenterWorld(cellPos);

            return NavigationGraph.GetNode(cellCenter);
        }

        /// <summary>
        /// Calcula o caminho mínimo de um personagem até um nó-alvo.
        /// </summary>
        public PathContext ComputePath(CharacterInstance character, Node target, PathFactory pathFactory)
        {
            if (target == null)
                return null;

            return pathFactory.CreatePath(this, character, target);
        }

        /// <summary>
        /// Obtém a melhor possibilidade de ataque para um alvo específico.
        /// Retorna null se não houver ataque viável.
        /// </summary>
        public AttackContext ComputeAttack(CharacterInstance attacker, Node target, AttackFactory attackFactory)
        {
            if (attacker == null)
                return null;
            // Usa a melhor intenção de ataque para o alvo desejado
            return attackFactory.CreateAttack(this, attacker, attacker.CurrentNode, target);
        }

        /// <summary>
        /// Adiciona um prop ao grafo e atualiza os estados.
        /// </summary>
        public void AddProp(Prop prop)
        {
            // Inactive props are reactivated on add, so a prop re-added after deactivation becomes
            // usable again.
            if (!prop.Active)
            {
                prop.Reactivate();
            }

            Props.Add(prop);
            AllProps.Add(prop);
            OnPropsUpdated();
        }

        /// <summary>
        /// Adiciona uma lista de props ao grafo e atualiza os estados.
        /// </summary>
        public void AddProps(List<Prop> props)
        {
            foreach (var prop in props)
            {
                if (!prop.Active)
                {
                    prop.Reactivate();
                }

                Props.Add(prop);
                AllProps.Add(prop);
            }

            // For the list overload, listeners run once after the whole batch is added.
            OnPropsUpdated(); // Garante que o redraw seja feito apenas uma vez após a adição de todos os props
        }

        public void AddExitZoneNode(Node node)
        {
            ExitZone.AddNotNullNoDuplicate(node);
        }

        /// <summary>
        /// Limpa todo o grafo tático e seus nós.
        /// </summary>
        public void Clear()
        {
            Prop.RegisterDeactivatedCallback(OnPropsDeactivatedCallback, false);
            // AllProps is cleared, including props already removed from Props, so inactive ones
            // are cleared too.
            foreach (var prop in AllProps)
            {
                prop.Clear();
            }

            Props.Clear();
            AllProps.Clear();
            OnPropsUpdated();

            foreach (var vehicle in Vehicles)
            {
                vehicle.DestroyGO();
            }

            Vehicles.Clear();

            foreach (var prisoner in Prisoners)
            {
                prisoner.DestroyGO();
            }

            Prisoners.Clear();
            
            foreach (var miner in Miners)
            {
                miner.DestroyGO();
            }

            Miners.Clear();

            if (Boss != null)
            {
                Boss.DestroyGO();
                Boss = null;
            }

            AllSpecialSpawns.Clear();

            // Nodes are deactivated before the navigation graph drops them, while Nodes still
            // enumerates them.
            foreach (var node in Nodes)
            {
                node.Deactivate();
            }

            NavigationGraph.Clear();
            // ExtendGraph is created on demand here even if it was never used.
            ExtendGraph.ClearAndDeactivateNodes();
        }
        #endregion Public
        #region Room Compute

        public static void FillNodesImmediate(Room room, Vector2Int offset, List<Node> nodes)
        {
            IEnumerator computation = ComputeAndCacheNodes(room, offset, nodes);
            // Drains the enumerator synchronously. The 10000 cap bounds the loop; with a step of
            // 20 cells per yield it covers about 200000 cells. Larger rooms would be cut short
            // silently.
            for (int ii = 0; computation.MoveNext() && ii < 10000; ii++)
            {
            }
        }

        public static DijkstraGraph ComputeGraphImmediate(Room room) => ComputeGraphImmediate(room, Vector2Int.zero, new List<Node>());

        public static DijkstraGraph ComputeGraphImmediate(Room room, Vector2Int offset, List<Node> nodes)
        {
            Vector3Int size = room.GetSize();
            FillNodesImmediate(room, offset, nodes);
            return TilemapGraphComputer.ComputeGraphImmediate(size, nodes);
        }

        public static TilemapGraphComputer.AsyncComputeGraph ComputeGraphAsync(Room room, Vector2Int offset,
            List<Node> nodes)
        {
            Vector3Int size = room.GetSize();
            return TilemapGraphComputer.ComputeGraph(ComputeAndCacheNodes(room, offset, nodes), size, nodes);
        }

        private static IEnumerator ComputeAndCacheNodes(Room room, Vector2Int offset, List<Node> nodes)
        {
            int startX = offset.x;
            int startY = offset.y;

            BoundsInt bounds = room.GetBounds();
            int ii = 0;
            int step = 20; // We'll wait every 20 nodes, chosen arbitrarily.
            using (PoolableList<Node>.Pool(out var nodesCache))
            {
                for (int x = bounds.xMin; x < bounds.xMax; x++)
                {
                    for (int y = bounds.yMin; y < bounds.yMax; y++)
                    {
                        nodesCache.Clear();
                        // Graph coordinates are room-local cell indices shifted by offset.
                        // Example: bounds.xMin = 5 and offset.x = 10 maps cell x = 7 to xCoord 12.
                        CacheNodesAtCoordinates(room, x, y, startX + x - bounds.xMin, startY + y - bounds.yMin,
                            nodesCache);
                        // Cached nodes are added while skipping nulls and entries already in the
                        // list.
                        nodes.AddRangeNotNullNoDuplicate(nodesCache);

                        // Yields once every 20 cells, not every 20 nodes, to spread work over
                        // frames.
                        if (++ii >= step)
                        {
                            ii = 0;
                            yield return null;
                        }
                    }
                }
            }
        }

        private static void CacheNodesAtCoordinates(Room room, int x, int y, int xCoord, int yCoord, List<Node> nodes)
        {
            // The elevation cache is a static shared list, cleared on every cell. These static
            // helpers are not reentrant across concurrent computations.
            GetElevationsCache.Clear();
            Vector3Int coordInCells = new(x, y, 0);
            room.FillElevations(coordInCells, GetElevationsCache);

            ClearUnwalkableNodes();
            foreach (var elevInfoTuple in GetElevationsCache)
            {
                // Negative elevations produce no node.
                if (elevInfoTuple.elevation < 0)
                {
                    continue;
                }

                Vector3 cellCenter = room.GetCellCenterWorld(coordInCells);
                Vector3Int coordinates = new(xCoord, yCoord, elevInfoTuple.elevation);
                // A node with the same coordinates only triggers a warning. The new node is still
                // added, so duplicates can exist in the list.
                if (nodes.TryFind(n => n.Coordinates == coordinates, out Node contained))
                {
                    Debug.LogWarning($"Trying to create a node at {coordinates} but there is already node {contained}!");
                }

                Node node = new(cellCenter, coordinates);
                // Nodes flagged excludeNav are still created and added, but start deactivated with
                // excludeNav: false passed to Deactivate.
                if (elevInfoTuple.excludeNav)
                {
                    node.Deactivate(excludeNav: false);
                }

                nodes.Add(node);
            }
        }

        private static void ClearUnwalkableNodes()
        {
            // With zero or one elevation there is nothing to stack, so sorting and pruning are
            // skipped.
            if (GetElevationsCache.Count <= 1)
            {
                return;
            }

            GetElevationsCache.Sort(Compare);

            // Walks from the top down and removes index ii - 1, so the entries above ii have
            // already been checked and removal never shifts an unvisited index past the cursor. At
            // least one elevation always remains.
            for (int ii = GetElevationsCache.Count - 1; GetElevationsCache.Count > 1 && ii > 0; ii--)
            {
                ElevInfo curr = GetElevationsCache[ii];
                ElevInfo prev = GetElevationsCache[ii - 1];
                // Elevations are sorted ascending, so curr sits directly above prev. If curr's top
                // is less than 2 above prev's top, prev has no standing room and is dropped.
                // Example: prev elevation 0 height 2 (top 2), curr elevation 1 height 2 (top 3),
                // gap 1, so prev is removed.
                if (curr.elevation + curr.height - (prev.elevation + prev.height) < 2)
                {
                    // The current structure sits right on top of previous one. It is not possible to go on top of that structure.
                    GetElevationsCache.RemoveAt(ii - 1);
                    continue;
                }
            }
        }

        /// <summary>
        /// Orders by elevation ascending and, for equal elevation, by height descending. Ties
        /// therefore put the taller structure first, so the shorter one at the same base ends up at
        /// the higher index in ClearUnwalkableNodes.
        /// </summary>
        private static int Compare(ElevInfo a, ElevInfo b)
        {
            if (a.elevation < b.elevation)
            {
                return -1;
            }

            if (a.elevation > b.elevation)
            {
                return 1;
            }

            if (a.height < b.height)
            {
                return 1;
            }

            if (a.height > b.height)
            {
                return -1;
            }

            return 0;
        }

        internal class AsyncComputeDijkstraGraph : CustomYieldInstruction
        {
            private WaitForRentetorCoroutine _routine;
            internal DijkstraGraph computedGraph;

            public AsyncComputeDijkstraGraph(TacticMapRoom room, Vector2Int offset)
            {
                _routine = CoroutineHelper.StartCoroutine(Run(room, offset));
            }

            public override bool keepWaiting => _routine.keepWaiting;

            private IEnumerator Run(TacticMapRoom tacicMapRoom, Vector2Int offset)
            {
                // The null-conditional only guards this line. A null room still fails in
                // ComputeAndCacheNodes and at SetNodes.
                var room = tacicMapRoom?.RoomInstance;
                List<Node> nodes = new(100);
                yield return ComputeAndCacheNodes(room, offset, nodes);

                Vector3Int size = room.GetSize();

                // A null node enumerator is passed because the nodes were already filled above.
                var computation = TilemapGraphComputer.ComputeGraph(null, size, nodes);
                yield return computation;
                computedGraph = computation.computedGraph;

                // Nodes are cached to make the data immediately available for potential blocking operations, as gimmicks
                tacicMapRoom.SetNodes(computation.computedGraph.NodesList);
            }
        }

        internal class AsyncConnectDijkstraGraph : CustomYieldInstruction
        {
            private WaitForRentetorCoroutine _routine;
            internal DijkstraGraph computedGraph;

            public AsyncConnectDijkstraGraph(TacticMapGraph tacticMap, TacticMapRoom prev, TacticMapRoom room,
                Grid grid, EDirection direction)
            {
                _routine = CoroutineHelper.StartCoroutine(Run(tacticMap, prev, room, direction));
            }

            private IEnumerator Run(TacticMapGraph tacticMap, TacticMapRoom p, TacticMapRoom n, EDirection direction)
            {
                Vector2Int prevOffset = p.GraphOffset;
                var prev = p.RoomInstance;
                var next = n.RoomInstance;
                // The new room's offset is relative to the previous room's offset, which keeps
                // graph coordinates cumulative along the chain of connected rooms.
                Vector2Int offset = tacticMap.GetDijkstraGraphOffset(prev, next, direction);
                offset += prevOffset;

                AsyncComputeDijkstraGraph computation = new(n, offset);
                yield return computation;

                DijkstraGraph nextDijkstra = computation.computedGraph;
                tacticMap.ConnectGraph(prev, next, nextDijkstra, direction);

                // GraphOffset is set only after the graph is connected. Code reading it during the
                // computation still sees the old value.
                n.GraphOffset = offset;

                //Compute edges for connections
                Vector3Int size = next.GetSize();

                // Edges are computed a second time on the connected node list so that links across
                // the room boundary are included.
                var edgesComputation =
                    TilemapGraphComputer.ComputeGraph(null, size, nextDijkstra.NodesList);
                yield return edgesComputation;
                computedGraph = edgesComputation.computedGraph;
            }

            public override bool keepWaiting => _routine.keepWaiting;
        }

        #endregion Room Compute
        
        #region Private

        /// <summary>
        /// Any prop change invalidates both sorting caches, because sorting depends on which props
        /// are present.
        /// </summary>
        private void OnPropsUpdated()
        {
            _onPropsUpdatedCallback?.Invoke();
            SortingIncludeCosmectic.Clear();
            SortingNoCosmectic.Clear();
        }

        public struct SSorting
        {
            public string layer;
            public int order;
        }
        #endregion
    }
}
