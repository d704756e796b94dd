/*
 * Builds runtime Prop objects for tactic-map tiles and attaches one behaviour module per prop
 * config the tile declares, reading each module's settings from the tile through the
 * ModuleParameter keys held here. GetProp is the entry point: it first builds an optional fallback
 * prop from another tile, then collects the tile's configs, sorts them by _setupOrder, and passes
 * each one through AddModule. AddModule runs every TryAdd method, and each of them acts only when
 * the config matches its own field. Restore rebuilds a prop from saved PropData as a coroutine,
 * and it can spawn trampolines, nanite clouds, mines and flames. ResetCoveredNodes recomputes the
 * covered-node sets of existing Cover and DeathRaySplitter modules against the current graph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.Vehicles;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [CreateAssetMenu(fileName = "PropModuleConfigTable", menuName = "ValleLia/TacticMap/PropModuleConfigTable")]
    public class PropModuleConfigTable : ScriptableObject
    {
        /// <summary>
        /// Sets the priority order in which a tile's configs are turned into modules. Configs
        /// missing from this list go after all listed ones, and an empty list leaves the tile's own
        /// order untouched.
        /// </summary>
        [SerializeField] private List<PropModuleConfig> _setupOrder;
        
        [SerializeField] private PropModuleConfig _cover;
        /// <summary>
        /// Parameter key read as an int from the tile. It becomes the damage reduction passed to
        /// the Cover module.
        /// </summary>
        [SerializeField] private ModuleParameter _coverDamageReduction;
        /// <summary>
        /// Parameter key for the area pattern, relative to the prop origin, that FillCoveredNodes
        /// expands into covered nodes. The same key is read for DeathRaySplitter props.
        /// </summary>
        [SerializeField] private ModuleParameter _coverSafeZone;
        
        [SerializeField] private PropModuleConfig _interactible;
        [SerializeField] private PropModuleConfig _interactibleSwitch;
        [SerializeField] private ModuleParameter _interactibleAnim;
        /// <summary>
        /// Parameter key for a tile reference. TryAddInteractible builds a second prop from that
        /// tile and hands it to the interactible module.
        /// </summary>
        [SerializeField] private ModuleParameter _interactibleFallback;
        [SerializeField] private PropModuleConfig _explorerCristal;
        
        [SerializeField] private ModuleParameter _interactionAnimationOverride;
        [SerializeField] private ModuleParameter _interactionPlayAnimationDelay;
        /// <summary>
        /// Read as an int. A value of 0 makes the interactible animation blocking, and any other
        /// value makes it non-blocking.
        /// </summary>
        [SerializeField] private ModuleParameter _interactionNonBlockingAnim;

        [SerializeField] private PropModuleConfig _aeshiNeroCannon;
        [SerializeField] private ModuleParameter _aeshiNeroCannonDirection;
        [SerializeField] private InteractiblesConfig _interactiblesConfig;

        [SerializeField] private PropModuleConfig _obstacle;
        [SerializeField] private PropModuleConfig _levelDesignObstacle;
        [SerializeField] private PropModuleConfig _semiObstacle;
        [SerializeField] private PropModuleConfig _lineOfSightObstacle;
        /// <summary>
        /// Shared elevation key for obstacles and destructibles. GetObstacleElevation replaces a
        /// value of 0 or less with the tile's Size.z.
        /// </summary>
        [SerializeField] private ModuleParameter _obstacleElevation;

        [SerializeField] private PropModuleConfig _destructible;
        [SerializeField] private ApplyDamage _destructibleApplyDamage;
        [SerializeField] private AttackFactory _destructibleAttackFactory;
        [SerializeField] private AttackManager _destructibleAttackManager;
        [SerializeField] private AttackPostProcess _destructibleAttackPostprocess;
        [SerializeField] private ModuleParameter _destructibleHealthPoints;
        /// <summary>
        /// Key for the replacement tile that GetProp loads and builds as a deactivated fallback
        /// prop. It is checked for every tile, not just destructible ones.
        /// </summary>
        [SerializeField] private ModuleParameter _destructibleFallbackTile;
        [SerializeField] private ModuleParameter _destructibleHitAnim;
        [SerializeField] private ModuleParameter _destructibleDeathAnim;
        [SerializeField] private ModuleParameter _destructibleWeapon;
        [SerializeField] private DummyCharacterInstance _dummyCharacter;
        /// <summary>
        /// Addressable prefab instantiated for each dummy weapon. GetDummy and
        /// SetUpDestructibleDummies both use it.
        /// </summary>
        [SerializeField] private AssetReferenceGameObject _dummyWeaponRef;
        /// <summary>
        /// Extra weapon added to a plain Destructible's dummy in SetUpDestructibleDummies. Only
        /// TryAddDestructible passes it.
        /// </summary>
        [SerializeField] private WeaponSheet _destructibleFallWeapon;
        
        [SerializeField] private PropModuleConfig _tower;
        [SerializeField] private ModuleParameter _towerEnemySheet;

        [SerializeField] private PropModuleConfig _compositeTile;
        [SerializeField] private ModuleParameter _tilesList;

        [SerializeField] private PropModuleConfig _quicksand;
        [SerializeField] private ModuleParameter _quicksandWeightModifier;
        [SerializeField] private ModuleParameter _quicksandDuration;

        [SerializeField] private PropModuleConfig _leafCarpet;
        [SerializeField] private ModuleParameter _leafCarpetFallAnim;
        [SerializeField] private ModuleParameter _leafCarpetWaitForFramesAfterJump;
        [SerializeField] private LeafCarpetConfig _leafCarpetConfig;

        [SerializeField] private PropModuleConfig _sarcophagus;
        [SerializeField] private ModuleParameter _sarcophagusRangeDetection;
        [SerializeField] private ModuleParameter _sarcophagusEnemySheet;
        [SerializeField] private ModuleParameter _sarcophagusFireDeathAnim;
        [SerializeField] private ModuleParameter _sarcophagusRangeDetectionAnim;
        [SerializeField] private ModuleParameter _sarcophagusRangeDetectionAnimForeground;
        [SerializeField] private SarcophagusConfig _sarcophagusConfig;

        [SerializeField] private PropModuleConfig _geyser;
        [SerializeField] private ModuleParameter _geyserActivateAnim;
        [SerializeField] private ModuleParameter _geyserDeactivateAnim;
        [SerializeField] private ModuleParameter _geyserOffAnim;
        [SerializeField] private GeyserPathPostProcessor _geyserPostProcessor;
        [SerializeField] private PropModuleConfig _crane;
        [SerializeField] private CraneVisualConfiguration _craneConfig;
        
        
        [SerializeField] private PropModuleConfig _snakeBasket;
        [SerializeField] private ModuleParameter _snakeInitialState;
        [SerializeField] private ModuleParameter _snakeVigilanceZone;
        [SerializeField] private ModuleParameter _snakeAnimationPrefix;
        [SerializeField] private ModuleParameter _snakeTurnsOutBeforeHiding;
        [SerializeField] private ModuleParameter _basketIdleInsideAnim;
        [SerializeField] private ModuleParameter _basketIdleOutsideAnim;
        [SerializeField] private ModuleParameter _basketAwokenAnim;
        [SerializeField] private ModuleParameter _basketReturnAnim;
        [SerializeField] private ModuleParameter _basketAttackAnim;
        [SerializeField] private DummyCharacterInstance _snakeDummyCharacter;
        [SerializeField] private SnakeBasketConfig _snakeBasketConfig;

        [SerializeField] private FlamePostProcessor _flamePrefab;
        [SerializeField] private LandMineInstance _minePrefab;
        [SerializeField] private WeaponSheet _mineWeapon;
        [SerializeField] private WeaponSheet _electricMineWeapon;
        /// <summary>
        /// Range given to trampolines made by SpawnTrampoline. Its default is 1 to 10, while
        /// catapults read their range from the tile.
        /// </summary>
        [SerializeField] private Vector2Int _trampolineRange = new Vector2Int(1, 10);

        [SerializeField] private PropModuleConfig _creeper;
        [SerializeField] private ModuleParameter _creeperElevation;
        [SerializeField] private ModuleParameter _creeperDirection;
        [SerializeField] private ModuleParameter _creeperFallAnim;
        [SerializeField] private ModuleParameter _creeperDownAnim;
        [SerializeField] private ModuleParameter _creeperRewindAnim;
        [SerializeField] private CreeperConfig _creeperConfig;

        [SerializeField] private PropModuleConfig _communicationsTent;
        [SerializeField] private PropModuleConfig _communicationsAntenna;
        [SerializeField] private CommunicationsAntennaPostProcessor _communicationsAntennaPostProcessor;

        [SerializeField] private PropModuleConfig _catapult;
        [SerializeField] private Values.CurveValue _catapultCurve;
        [SerializeField] private PathPostProcess _catapultPathPostProcess;
        [SerializeField] private ModuleParameter _catapultMinRange;
        [SerializeField] private ModuleParameter _catapultMaxRange;
        [SerializeField] private ModuleParameter _catapultcheckAltitude;
        [SerializeField] private CatapultConfig _catapultConfig;
        [SerializeField] private AssetReferenceGameObject _trampolinePrefabRef;

        [SerializeField] private PropModuleConfig _incubator;
        [SerializeField] private ModuleParameter _incubatorIdleKnockAnim;
        [SerializeField] private ModuleParameter _incubatorOpenAnim;

        [SerializeField] private PropModuleConfig _mine;
        
        [SerializeField] private PropModuleConfig _deathRaySplitter;

        [SerializeField] private PropModuleConfig _sewerDrain;
        
        [SerializeField] private PropModuleConfig _lava;
        [SerializeField] private NanitesCloudInstance _nanitesPrefab;
        
        /// <summary>
        /// Cache of quicksand weight modifiers keyed by config, consulted in TryAddQuicksand before
        /// a new modifier is built from tile values.
        /// </summary>
        private Dictionary<PropModuleConfig, WeightModifier> _quicksandModifiers;

        /// <summary>
        /// Created on first access with room for 10 entries, so a table that never sees quicksand
        /// never allocates it.
        /// </summary>
        private Dictionary<PropModuleConfig, WeightModifier> QuicksandModifiers => _quicksandModifiers ??= new(10);

        Comparison<PropModuleConfig> _propModuleConfigComparaison;
        /// <summary>
        /// Holds the comparison delegate once. Passing the method group straight to Sort would
        /// create a new delegate on each call to ReorderPropConfig.
        /// </summary>
        private Comparison<PropModuleConfig> PropModuleConfigComparaison => _propModuleConfigComparaison ??= PropModuleConfigCompare;

        public SarcophagusConfig SarcophagusConfig => _sarcophagusConfig;

        /// <summary>
        /// The fallback prop is built first and the main prop second, and the fallback is attached
        /// only after every module is added. The nodes set is used both to look up occupied nodes
        /// and for module areas. The recursive call for the fallback tile uses the same origin node
        /// and graph. If that tile also names a fallback, the recursion continues down the chain.
        /// </summary>
        public Prop GetProp(TacticMapFactory factory, TacticMapGraph tacticMapGraph, TacticMapRoom room, Tilemap tilemap, MsTile tile, Node node, DijkstraGraph graph, HashSet<Node> nodes)
        {
            var fallbackRef = tile.GetTileRef(_destructibleFallbackTile);

            Prop fallback = null;

            if (fallbackRef != null && fallbackRef.RuntimeKeyIsValid())
            {
                // use async operations to reduce concurrent loads
                AsyncOperationHandle<MsTile> handle = Addressables.LoadAssetAsync<MsTile>(fallbackRef);
                // Blocks until the fallback tile asset is loaded, so the rest of GetProp can run
                // synchronously.
                handle.WaitForCompletion();
                fallback = GetProp(factory, tacticMapGraph, room, tilemap, handle.Result, node, graph, nodes);
                // The fallback starts deactivated. It is built and registered in full but stays
                // dormant while the main prop exists.
                fallback.Deactivate();
                // The handle is released only after the fallback prop has been fully built from
                // handle.Result.
                Addressables.Release(handle);
            }

            // Rented list returned to the pool when GetProp exits. Modules must not keep a
            // reference to configs.
            using var _ = PoolableList<PropModuleConfig>.Pool(out var configs);
            tile.FillProps(configs);

            // Occupied nodes come from the tile's footprint and relative elevations, which may be
            // fewer than Size.x times Size.y if some nodes are missing from the set.
            var prop = new Prop(GetOccupiedNodes(tile, node, nodes), room, tilemap);
            prop.SetTile(tile);
            // Sorting before the loop makes modules attach in _setupOrder priority, so a module
            // added later can rely on earlier ones already being on the prop.
            ReorderPropConfig(configs);
            foreach (var config in configs)
            {
                AddModule(tile, prop, config, graph, factory, tacticMapGraph, nodes);
            }
            
            prop.SetFallback(fallback);
            
            return prop;
        }

        /// <summary>
        /// Coroutine that rebuilds a prop from save data, and it sets propWrapper.value before the
        /// first yield so the caller can read it. Nodes are looked up by coordinates, with nulls
        /// and duplicates dropped. If none resolve, the coroutine ends without creating a prop and
        /// the wrapper is left as it was. Each saved effect with a positive duration or active flag
        /// gets a fresh module, and prop.Restore receives the full data last.
        /// </summary>
        internal IEnumerator Restore(TacticMapGraph graph, PropData data, PoolableWrapper<Prop> propWrapper)
        {
            var nodes = new List<Node>(data.nodes.Length);
            foreach (var node in data.nodes)
            {
                nodes.AddNotNullNoDuplicate(graph.GetNodeByCoordinates(node));
            }

            // A count mismatch means some saved coordinates had no node or were duplicates. The
            // prop is still restored from whatever nodes were found.
            if (nodes.Count != data.nodes.Length)
            {
                Debug.LogError($"Could not restore all nodes for {data.uniqueId}");
            }
            
            if (nodes.IsNullOrEmpty())
            {
                yield break;
            }

            // Room and tilemap are null here, unlike props made by GetProp. The trailing true is
            // the only difference in the constructor call.
            var prop = new Prop(nodes, null, null, true);
            propWrapper.value = prop;
            
            if (data.flameData.durationInTurns > 0)
            {
                var flameVisual = _flamePrefab.Get(graph, prop.Origin);
                // The flame is created with duration 0 and only the saved owner id, and the saved
                // duration is not passed to this constructor.
                prop.AddModule(new Flame(flameVisual, 0, data.flameData.ownerUniquedId));
            }
            
            if (data.holyFireData.durationInTurns > 0)
            {
                var fireInstance = _flamePrefab.GetHolyFireInstance(graph, prop.Origin);
                prop.AddModule(new HolyFire(fireInstance, 0));
            }
            
            if (data.landMineData.hasMine)
            {
                // The mine visual starts fully transparent (alpha 0) before Init.
                var mineInstance = Instantiate(_minePrefab);
                mineInstance.Renderer.SafeSetAlpha(0);
                // A mine is electric only when its saved owner is found on the graph and is a
                // player. For example, a mine whose owner has left the graph restores as a plain
                // LandMine with _mineWeapon.
                var isElectricMine = graph.TryGetCharacter(data.landMineData.owner, out var mineOwner) && mineOwner.IsPlayer();
                var mineSheet = isElectricMine ? _electricMineWeapon : _mineWeapon;
                mineInstance.Init(prop.Origin, mineSheet);
                LandMine mine = isElectricMine ? new ElectricMine(mineInstance, mineOwner) : new LandMine(mineInstance);
                prop.AddModule(mine);
                
                if (isElectricMine)
                {
                    // Only electric mines wait on SetAnims(true) before restoring continues, which
                    // delays prop.Restore until it completes.
                    yield return mineInstance.SetAnims(true);
                }
            }
            
            if (data.quicksandData.durationInTurns > 0)
            {
                // Restored quicksand has a null weight modifier and zero duration, and Init is not
                // called, unlike in TryAddQuicksand.
                var quicksandModule = new Quicksand(null, 0);
                prop.AddModule(quicksandModule);
            }
            
            // A trampoline returns only if it had uses left. With maxUses 3 and usesCount 2 it is
            // spawned. With usesCount 3, or maxUses 0, nothing is spawned.
            if (data.trampolineData.maxUses > 0 && data.trampolineData.usesCount < data.trampolineData.maxUses)
            {
                var trampoline = SpawnTrampoline(prop);
                trampoline.Restore(data.trampolineData);
            }
            
            if (data.nanitesCloudData.durationInTurns > 0)
            {
                var nanites = SpawnNanites(prop, data.nanitesCloudData.durationInTurns);
                nanites.Restore(data.nanitesCloudData);
            }
            
            prop.Restore(graph, data);
        }

        /// <summary>
        /// Recomputes cover and death-ray-splitter zones against graph.NodesHash, for example after
        /// the graph's nodes change. Both module lists are rented from the graph and returned when
        /// the method ends. Modules whose tile or prop is missing are skipped and keep their old
        /// nodes.
        /// </summary>
        internal void ResetCoveredNodes(TacticMapGraph graph)
        {
            using var _ = graph.PoolPropModules(out List<Cover> covers);
            using var __ = graph.PoolPropModules(out List<DeathRaySplitter> deathRaySplitters);
            foreach (var cover in covers)
            {
                if (cover.PropTile.IsNull() || cover.Prop == null)
                {
                    continue;
                }
                
                // A new pooled list is rented for each module. Each one is returned at the end of
                // its loop iteration, after ResetCoveredNodes has consumed it.
                using var _1 = PoolableList<Node>.Pool(out var nodes);
                FillCoveredNodes(cover.PropTile, cover.Prop, graph.NodesHash, nodes);
                cover.ResetCoveredNodes(nodes);
            }
            
            foreach (var deathRaySplitter in deathRaySplitters)
            {
                if (deathRaySplitter.PropTile.IsNull() || deathRaySplitter.Prop == null)
                {
                    continue;
                }
                
                using var _1 = PoolableList<Node>.Pool(out var nodes);
                FillCoveredNodes(deathRaySplitter.PropTile, deathRaySplitter.Prop, graph.NodesHash, nodes);
                deathRaySplitter.ResetCoveredNodes(nodes);
            }
        }

        /// <summary>
        /// Attaches three modules to the given prop: the trampoline, a semi obstacle and an
        /// interactible driven by the trampoline instance's activation. The trampoline reuses the
        /// catapult config, curve and path post-process, but uses the fixed _trampolineRange and
        /// does not check altitude. The prefab is instantiated synchronously, and its handle is
        /// handed to the instance.
        /// </summary>
        public Trampoline SpawnTrampoline(Prop prop)
        {
            var trampoline = new Trampoline(_catapultConfig, _trampolineRange, false, _catapultCurve, _catapultPathPostProcess);
            prop.AddModule(trampoline);

            var handle = Addressables.InstantiateAsync(_trampolinePrefabRef);
            handle.WaitForCompletion();
            var trampolineInstance = handle.Result.GetComponent<TrampolineInstance>();
            trampolineInstance.SetPrefabInstantiateOperation(handle);
            
            trampolineInstance.Init(prop.Origin);
            trampoline.SetInstance(trampolineInstance);
            // The trampoline is hidden right after creation, so callers that need it visible must
            // show it themselves.
            trampoline.Hide();
            
            prop.AddModule(new Obstacle(true, false, false));
            
            // Uses the instance's activation animation and delay, no fallback, the "none"
            // animation override and a non-blocking animation, with the shared interactibles
            // config.
            Interactible interactible = new(trampolineInstance.Activation, null, "none", trampolineInstance.ActivationDelay, false, _interactiblesConfig);
            prop.AddModule(interactible);

            return trampoline;
        }

        /// <summary>
        /// Creates the nanite cloud module with the given duration in turns, instantiates its
        /// visual at the prop origin, and attaches it to the prop.
        /// </summary>
        public NanitesCloud SpawnNanites(Prop prop, int duration)
        {
            var nanites = new NanitesCloud(duration);

            var instance = Instantiate(_nanitesPrefab);
            instance.Init(prop.Origin);
            nanites.Instance = instance;
            
            prop.AddModule(nanites);
            return nanites;
        }
        
        /// <summary>
        /// Orders configs by their index in _setupOrder, and any config not in the list sorts after
        /// every listed one. With _setupOrder [Obstacle, Cover] and configs [Cover, Tower,
        /// Obstacle], indexes are 1, -1 and 0, giving [Obstacle, Cover, Tower]. List.Sort is not
        /// stable, so the relative order of several unlisted configs is not guaranteed.
        /// </summary>
        private int PropModuleConfigCompare(PropModuleConfig a, PropModuleConfig b)
        {
            var indexA = _setupOrder.IndexOf(a);
            var indexB = _setupOrder.IndexOf(b);
            
            if (indexA < 0)
            {
                // Two unlisted configs compare as equal, and an unlisted config against a listed
                // one returns 1 so it moves later.
                return indexB < 0 ? 0 : 1;
            }

            if (indexB < 0)
            {
                return -1;
            }

            return indexA.CompareTo(indexB);
        }

        private void ReorderPropConfig(List<PropModuleConfig> configs)
        {
            // With no setup order every comparison would return 0, so sorting is skipped and the
            // order from tile.FillProps is kept.
            if (_setupOrder.IsNullOrEmpty())
            {
                return;
            }

            configs.Sort(PropModuleConfigComparaison);
        }

        /// <summary>
        /// Every config is offered to all TryAdd methods. Each method returns early unless the
        /// config is its own field, so a config matching no field adds nothing. The call order here
        /// matters only when one config equals several fields. Within a prop, module order follows
        /// the sorted config order in GetProp.
        /// </summary>
        private void AddModule(MsTile tile, Prop prop, PropModuleConfig config, DijkstraGraph graph, TacticMapFactory factory, TacticMapGraph tacticMapGraph, HashSet<Node> nodes)
        {
            TryAddCover(tile, prop, config, nodes);
            TryAddDestructible(tile, prop, config, graph);
            TryAddInteractible(tile, prop, config, graph, factory, tacticMapGraph, nodes);
            TryAddObstacle(tile, prop, config);
            TryAddTower(tile, prop, config);
            TryAddCristal(tile, prop, config);
            TryAddAeshiNeroCannon(tile, prop, config, tacticMapGraph);
            TryAddComposite(tile, prop, config, factory, tacticMapGraph);
            TryAddQuicksand(tile, prop, config);
            TryAddDeathRaySplitter(tile, prop, config, nodes);
            TryAddSarcophagus(tile, prop, config, graph, factory, tacticMapGraph);
            TryAddGeyser(tile, prop, config);
            TryAddCrane(tile, prop, config, graph, tacticMapGraph);
            TryAddSnakeBasket(tile, prop, config, graph, tacticMapGraph);
            TryAddLeafCarpet(tile, prop, config);
            TryAddCreeper(tile, prop, config);
            TryAddComunicationsTent(tile, prop, config);
            TryAddComunicationsAntenna(tile, prop, config);
            TryAddCatapult(tile, prop, config);
            TryAddMine(tile, prop, config);
            TryAddSewer(tile, prop, config);
            TryAddIncubator(tile, prop, config);
            TryAddLava(tile, prop, config);
        }

        /// <summary>
        /// The graph parameter is the node set used for pattern lookup, not a DijkstraGraph.
        /// </summary>
        private void TryAddCover(MsTile tile, Prop prop, PropModuleConfig config, HashSet<Node> graph)
        {
            if (config != _cover)
            {
                return;
            }

            var cover = GetCover(tile, prop, config, graph);
            prop.AddModule(cover);
        }

        private void TryAddInteractible(MsTile tile, Prop prop, PropModuleConfig config, DijkstraGraph graph, TacticMapFactory factory, TacticMapGraph tacticMapGraph, HashSet<Node> nodes) 
        {
            // Both the interactible and the switch config are handled here, sharing the same
            // parameter reads. They differ only in the module type built at the end.
            if (config != _interactible && config != _interactibleSwitch)
            {
                return;
            }
            
            var sprites = tile.GetAnimationValue(_interactibleAnim);
            var fallbackRef = tile.GetTileRef(_interactibleFallback);
            var animationOverride = tile.GetStringValue(_interactionAnimationOverride);
            var delayBeforePlay = tile.GetIntValue(_interactionPlayAnimationDelay);
            var isBlockingAnimation = tile.GetIntValue(_interactionNonBlockingAnim) == 0;
            Prop fallback = null;

            if (fallbackRef != null && fallbackRef.RuntimeKeyIsValid())
            {
                // use async operations to reduce concurrent loads
                AsyncOperationHandle<MsTile> handle = Addressables.LoadAssetAsync<MsTile>(fallbackRef);
                handle.WaitForCompletion();
                // The fallback prop is built at this prop's origin, room and tilemap by calling
                // GetProp recursively. It is not deactivated here but passed straight to the
                // module.
                fallback = GetProp(factory, tacticMapGraph, prop.Room, prop.Tilemap, handle.Result, prop.Origin, graph, nodes);
                Addressables.Release(handle);
            }
            
            // InteractibleSwitch receives no blocking flag. The value read from
            // _interactionNonBlockingAnim affects only the plain Interactible.
            PropModule module = config == _interactible ? new Interactible(sprites, fallback, animationOverride, delayBeforePlay, isBlockingAnimation, _interactiblesConfig) : new InteractibleSwitch(sprites, fallback, animationOverride, delayBeforePlay, _interactiblesConfig);
            
            prop.AddModule(module);
        }

        /// <summary>
        /// Each of the four obstacle configs maps to a different combination of the three Obstacle
        /// flags. For example, a level-design obstacle sets all three, and a line-of-sight obstacle
        /// sets only the second. Any other config leaves obstacle null and adds nothing.
        /// </summary>
        private void TryAddObstacle(MsTile tile, Prop prop, PropModuleConfig config)
        {
            Obstacle obstacle = null;
            
            if (config == _obstacle)
            {
                obstacle = new Obstacle(true, true, false);
            }
            else if (config == _levelDesignObstacle)
            {
                obstacle = new Obstacle(true, true, true);
            }
            else if (config == _semiObstacle)
            {
                obstacle = new Obstacle(true, false, false);
            }
            else if (config == _lineOfSightObstacle)
            {
                obstacle = new Obstacle(false, true, false);
            }
            
            if (obstacle != null)
            {
                prop.AddModule(obstacle);
                var elevation = GetObstacleElevation(tile);
                // Elevation is applied after the module is attached. For example, a parameter of 0
                // with tile Size.z 2 gives elevation 2.
                obstacle.SetElevation(elevation);
            }
        }
        
        

        private void TryAddTower(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _tower)
            {
                return;
            }

            // The tower gets the enemy sheet stored on the tile under _towerEnemySheet.
            var enemySheet = tile.GetEnemySheetValue(_towerEnemySheet);
            var tower = new Tower(enemySheet);
            prop.AddModule(tower);
        }
        private void TryAddCristal(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _explorerCristal)
            {
                return;
            }
           
            var tower = new ExplorerCristal();
            prop.AddModule(tower);
        }

        private void TryAddComposite(MsTile tile, Prop prop, PropModuleConfig config, TacticMapFactory factory, TacticMapGraph tacticMapGraph)
        {
            if (config != _compositeTile)
            {
                return;
            }

            var tilesList = tile.GetTilesList(_tilesList);
            // Passes this table along with the factory and graph to the composite module, so the
            // tiles in tilesList can be handled with the same configuration.
            var compositeProps = new CompositeTiles(tilesList, factory, tacticMapGraph, this);
            prop.AddModule(compositeProps);
        }

        /// <summary>
        /// Builds a Cover from the tile's damage reduction and the nodes in its safe-zone pattern.
        /// If the tile has no pattern, the node list is empty.
        /// </summary>
        private Cover GetCover(MsTile tile, Prop prop, PropModuleConfig config, HashSet<Node> graph)
        {
            var damageReduction = tile.GetIntValue(_coverDamageReduction);
            var nodes = new List<Node>(10);
            FillCoveredNodes(tile, prop, graph, nodes);
            
            return new Cover(damageReduction, nodes);
        }

        /// <summary>
        /// Appends to toFill, which may already hold entries. The pattern is expanded around the
        /// prop origin with no direction. Nodes at a different altitude from the origin are
        /// dropped, and so is the origin itself. An empty or null pattern leaves toFill unchanged.
        /// </summary>
        private void FillCoveredNodes(MsTile tile, Prop prop, HashSet<Node> allNodes, List<Node> toFill)
        {
            var patron = tile.GetPatronValue(_coverSafeZone);
            
            if (patron.IsNullOrEmpty())
            {
                return;
            }
            
            AoEPatron.FillNodes(patron, allNodes, prop.Origin, EDirection.NONE, false, toFill);
            // don't cover nodes that are not at the same elevation as the prop
            var altitude = prop.Origin.GetAltitude();
            // The loop runs backwards so RemoveAt does not shift entries that have not been
            // checked yet.
            for (var i = toFill.Count - 1; i >= 0; i--)
            {
                if (altitude != toFill[i].GetAltitude())
                {
                    toFill.RemoveAt(i);
                }
            }
            
            // Removes the prop's own origin, so a prop never covers the node it stands on.
            toFill.Remove(prop.Origin);
        }

        /// <summary>
        /// Walks the tile footprint from origin over Size.x by Size.y cells and looks up one node
        /// per cell. Missing nodes are logged and skipped rather than failing. For a 2 by 1 tile at
        /// origin (5,3,0), where cell x=1 has relative elevation 2, that cell maps to coordinates
        /// (6,3,1).
        /// </summary>
        private List<Node> GetOccupiedNodes(MsTile tile, Node origin, HashSet<Node> allNodes)
        {
            var nbX = tile.Size.x;
            var nbY = tile.Size.y;

            var nodes = new List<Node>(nbX * nbY);
            for (var x = 0; x < nbX; x++)
            {
                for (var y = 0; y < nbY; y++)
                {
                    // Obstacles use these relative coordinates to know from which point they should be using a node from the dijkstra graph to check for free space, 
                    // Relative elevation is computed like this:
                    // - the bottom left corner of a tile is elevation 0
                    // - each height point of a tile below 0.5 (which is considered neutral) is an additional 1 elevation
                    // - each height point of a tile above 0.5 is an additional -1 elevation (except 1 since it's the same layer as 0)
                    var elevation = tile.GetRelativeElevation(x, y);
                    
                    // the nodes of the dijkstra graph represent the "bottom" of a tile,
                    // as such, we need to get the node below the tile rather than the node for that tile
                    // since the elevation is 0 when the tile is on the same level as the origin node, we reduce 1
                    // bumps don't have relative elevation, because they're the top of the tile, not the bottom, so we ignore them
                    if (elevation > 0)
                    {
                        // Only positive elevations are shifted down. Zero and negative values are
                        // used unchanged, as the comments above describe for bumps.
                        elevation--;
                    }
                    
                    var coordinates = origin.Coordinates + new Vector3Int(x, y, elevation);
                    var node = GetNodeAtCoordinates(allNodes, coordinates);
                    
                    if (node == null)
                    {
                        Debug.LogWarning($"Fill prop couldn't find node: origin {origin} coordinates {coordinates}");
                        continue;
                    }
                    nodes.Add(node);
                }
            }

            return nodes;
        }

        /// <summary>
        /// Linear scan through the set, comparing coordinates. Each lookup costs time proportional
        /// to the node count, and the first match wins. Returns null if no node has those
        /// coordinates.
        /// </summary>
        private Node GetNodeAtCoordinates(HashSet<Node> nodes,  Vector3Int coordinates)
        {
            foreach (var node in nodes)
            {
                if (node.Coordinates == coordinates)
                {
                    return node;
                }
            }

            return null;
        }

        private void TryAddQuicksand(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _quicksand)
            {
                return;
            }

            // A cached modifier for this config takes priority. Otherwise a new one is built whose
            // factor is the tile's weight modifier value.
            if (!QuicksandModifiers.TryGetValue(config, out var modifier))
            {
                var weight = tile.GetIntValue(_quicksandWeightModifier);
                modifier = new WeightModifier() {factor = weight};
            }

            var duration = tile.GetIntValue(_quicksandDuration);
            var quicksand = new Quicksand(modifier, duration);
            prop.AddModule(quicksand);
            // Init runs only after the module has been attached to the prop.
            quicksand.Init();
        }

        private void TryAddDeathRaySplitter(MsTile tile, Prop prop, PropModuleConfig config, HashSet<Node> graph)
        {
            if (config != _deathRaySplitter)
            {
                return;
            }
            
            // Uses the same safe-zone pattern and same-altitude filtering as Cover, so a
            // splitter's nodes exclude its own origin.
            var nodes = new List<Node>(10);
            FillCoveredNodes(tile, prop, graph, nodes);
            
            var deathRaySplitter = new DeathRaySplitter(nodes);
            prop.AddModule(deathRaySplitter);
        }

        private void TryAddGeyser(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _geyser)
            {
                return;
            }

            var onAnims = tile.GetAnimationValue(_geyserActivateAnim);
            var deactivationAnims = tile.GetAnimationValue(_geyserDeactivateAnim);
            var offAnims = tile.GetAnimationValue(_geyserOffAnim);
            
            // The three animation sets are read from the tile, while the path post-processor is
            // shared by every geyser made from this table.
            var geyserModule = new Geyser(onAnims, deactivationAnims, offAnims, _geyserPostProcessor);
            prop.AddModule(geyserModule);
        }

        private void TryAddSnakeBasket(MsTile tile, Prop prop, PropModuleConfig config, DijkstraGraph graph, TacticMapGraph tacticMap)
        {
            if (config != _snakeBasket)
            {
                return;
            }

            // Reuses the destructible health, animation and weapon keys. Elevation comes straight
            // from tile.Size.z, without going through GetObstacleElevation. Any initial-state
            // value above 0 counts as true.
            var hp = tile.GetIntValue(_destructibleHealthPoints);
            var hitAnim = tile.GetAnimationValue(_destructibleHitAnim);
            var deathAnim = tile.GetAnimationValue(_destructibleDeathAnim);
            var elevation = tile.Size.z;
            var weapon = tile.GetWeapon(_destructibleWeapon);
            var initialState = tile.GetIntValue(_snakeInitialState) > 0;
            var patron = tile.GetPatronValue(_snakeVigilanceZone);
            
            var basketVigilanceZone = new List<Node>(10);
            // The vigilance pattern is expanded over the DijkstraGraph around the origin, then
            // trimmed to nodes at the same elevation as the origin.
            AoEPatron.FillNodes(patron, graph, prop.Origin, EDirection.NONE, false, basketVigilanceZone);
            
            // don't consider basket vigilance nodes that are not at the same elevation as the prop
            for (var i = basketVigilanceZone.Count - 1; i >= 0; i--)
            {
                if (!basketVigilanceZone[i].HasSameElevation(prop.Origin))
                {
                    basketVigilanceZone.RemoveAt(i);
                }
            }
            
            var turnsOutBeforeHiding = tile.GetIntValue(_snakeTurnsOutBeforeHiding);
            var basketIdleInternalAnim = tile.GetAnimationValue(_basketIdleInsideAnim);
            var basketIdleExternalAnim = tile.GetAnimationValue(_basketIdleOutsideAnim);
            var basketAwokeAnim = tile.GetAnimationValue(_basketAwokenAnim);
            var basketReturnAnim = tile.GetAnimationValue(_basketReturnAnim);
            var basketAttackAnim = tile.GetAnimationValue(_basketAttackAnim);
            var snakeVisualPrefix = tile.GetStringValue(_snakeAnimationPrefix);
            var snakeBasketModule = new SnakeBasket(_snakeBasketConfig, hp, hitAnim, deathAnim, elevation, weapon, initialState, turnsOutBeforeHiding, snakeVisualPrefix, basketVigilanceZone, basketIdleInternalAnim, basketIdleExternalAnim, basketAwokeAnim, hitAnim, basketReturnAnim, basketAttackAnim);
            prop.AddModule(snakeBasketModule);
            // The snake basket's dummy comes from _snakeDummyCharacter rather than the default
            // dummy prefab. No fall weapon is passed, so SetUpDestructibleDummies stops after the
            // first dummy weapon.
            SetUpDestructibleDummies(tile, snakeBasketModule, _snakeDummyCharacter);
        }
        
        private void TryAddLeafCarpet(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _leafCarpet)
            {
                return;
            }
            
            var fallAnim = tile.GetAnimationValue(_leafCarpetFallAnim);
            // Read as an int and passed to LeafCarpet as the wait-for-frames value.
            var waitFrames = tile.GetIntValue(_leafCarpetWaitForFramesAfterJump);
            var leafCarpet = new LeafCarpet(_leafCarpetConfig, fallAnim, waitFrames);
            prop.AddModule(leafCarpet);
        }

        private void TryAddCreeper(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _creeper)
            {
                return;
            }
            
            // The creeper elevation is read as-is, with no fallback to the tile size.
            var elevation = tile.GetIntValue(_creeperElevation);
            var direction = tile.GetDirection(_creeperDirection);
            var fallAnim = tile.GetAnimationValue(_creeperFallAnim);
            var downAnim = tile.GetAnimationValue(_creeperDownAnim);
            var rewindAnim = tile.GetAnimationValue(_creeperRewindAnim);
          
            var creeper = new Creeper(_creeperConfig, elevation, direction, fallAnim, downAnim, rewindAnim);
            prop.AddModule(creeper);
        }

        private void TryAddComunicationsTent(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _communicationsTent)
            {
                return;
            }
            
            var comunicationsTent = new CommunicationsTent();
            prop.AddModule(comunicationsTent);
        }
        
        private void TryAddComunicationsAntenna(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _communicationsAntenna)
            {
                return;
            }
            
            var comunicationsAntenna = new CommunicationsAntenna(_communicationsAntennaPostProcessor);
            prop.AddModule(comunicationsAntenna);
        }
        
        private void TryAddCatapult(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _catapult)
            {
                return;
            }
            
            var minRange = tile.GetIntValue(_catapultMinRange);
            var maxRange = tile.GetIntValue(_catapultMaxRange);
            var range = new Vector2Int(minRange, maxRange);
            var checkAltitude = tile.GetIntValue(_catapultcheckAltitude);
            // Range is built from the tile's min and max values, for example (2, 6). Any
            // checkAltitude value above 0 turns the altitude check on.
            var catapult = new Catapult(_catapultConfig, range, checkAltitude > 0, _catapultCurve, _catapultPathPostProcess);
            prop.AddModule(catapult);
        }

        private void TryAddMine(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _mine)
            {
                return;
            }

            // Uses the destructible weapon key. If the tile has no weapon, GetDummy returns a
            // dummy with no weapon attached.
            var casterSheet = tile.GetWeapon(_destructibleWeapon);
            var mine = new LandMine(GetDummy(casterSheet));
            prop.AddModule(mine);
        }

        private void TryAddSewer(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _sewerDrain)
            {
                return;
            }

            var sewer = new SewerDrain();
            prop.AddModule(sewer);
        }
        
        private void TryAddIncubator(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _incubator)
            {
                return;
            }

            var knockAnim = tile.GetAnimationValue(_incubatorIdleKnockAnim);
            var openAnim = tile.GetAnimationValue(_incubatorOpenAnim);
            
            var incubator = new Incubator(knockAnim, openAnim);
            prop.AddModule(incubator);
        }
        
        private void TryAddLava(MsTile tile, Prop prop, PropModuleConfig config)
        {
            if (config != _lava)
            {
                return;
            }

            // Lava gets two modules, a Hole and an obstacle with the same flags as a semi
            // obstacle, added in that order.
            var hole = new Hole();
            prop.AddModule(hole);
            
            var obstacle = new Obstacle(true, false, false);
            prop.AddModule(obstacle);
        }

        private void TryAddDestructible(MsTile tile, Prop prop, PropModuleConfig config, DijkstraGraph graph)
        {
            // Skipped when the same tile also declares a sarcophagus or crane, so those props
            // never get a second, plain Destructible module.
            if (config != _destructible || tile.HasProp(_sarcophagus) || tile.HasProp(_crane))
            {
                return;
            }

            var hp = tile.GetIntValue(_destructibleHealthPoints);
            var hitAnim = tile.GetAnimationValue(_destructibleHitAnim);
            var deathAnim = tile.GetAnimationValue(_destructibleDeathAnim);
            var elevation = GetDestructibleElevation(tile);
            var weapon = tile.GetWeapon(_destructibleWeapon);
            var destructible = new Destructible(hp, hitAnim, deathAnim, elevation, _destructibleApplyDamage, weapon, _destructibleAttackFactory, _destructibleAttackManager, _destructibleAttackPostprocess);
            prop.AddModule(destructible);
            
            // The only caller that passes _destructibleFallWeapon. Its dummy may therefore get a
            // second weapon unless the tile is also an obstacle.
            SetUpDestructibleDummies(tile, destructible, fallWeapon: _destructibleFallWeapon);
        }

        private void TryAddAeshiNeroCannon(MsTile tile, Prop prop, PropModuleConfig config, TacticMapGraph tacticMap)
        {
            if (config != _aeshiNeroCannon)
            {
                return;
            }

            var hp = tile.GetIntValue(_destructibleHealthPoints);
            var hitAnim = tile.GetAnimationValue(_destructibleHitAnim);
            var deathAnim = tile.GetAnimationValue(_destructibleDeathAnim);
            var elevation = GetDestructibleElevation(tile);
            var weapon = tile.GetWeapon(_destructibleWeapon);
            var direction = tile.GetDirection(_aeshiNeroCannonDirection);
            var aeshiNeroCannon = new AeshiNeroCannon(tacticMap, hp, hitAnim, deathAnim, elevation, _destructibleApplyDamage, weapon, _destructibleAttackFactory, _destructibleAttackManager, _destructibleAttackPostprocess, direction);
            prop.AddModule(aeshiNeroCannon);
            // The cannon uses the default dummy prefab and no fall weapon.
            SetUpDestructibleDummies(tile, aeshiNeroCannon);
        }
        
        private void TryAddSarcophagus(MsTile tile, Prop prop, PropModuleConfig config, DijkstraGraph graph, TacticMapFactory factory, TacticMapGraph tacticMapGraph)
        {
            if (config != _sarcophagus)
            {
                return;
            }

            var rangeDetection = tile.GetIntValue(_sarcophagusRangeDetection);
            var enemySheet = tile.GetEnemySheetValue(_sarcophagusEnemySheet);
            var deathAnim = tile.GetAnimationValue(_destructibleDeathAnim);
            var fireDeathAnim = tile.GetAnimationValue(_sarcophagusFireDeathAnim);
            var rangeDetectionAnim = tile.GetAnimationValue(_sarcophagusRangeDetectionAnim);
            var rangeDetectionAnimForeground = tile.GetAnimationValue(_sarcophagusRangeDetectionAnimForeground);
            var elevation = GetDestructibleElevation(tile);
            // Sarcophagus reads the shared death animation but no health or weapon, and it sets up
            // no dummy.
            var sarcophage = new Sarcophagus(factory, tacticMapGraph, _sarcophagusConfig, rangeDetection, enemySheet, deathAnim, fireDeathAnim, rangeDetectionAnim, rangeDetectionAnimForeground, elevation);
            prop.AddModule(sarcophage);
        }

        private void TryAddCrane(MsTile tile, Prop prop, PropModuleConfig config, DijkstraGraph graph, TacticMapGraph tacticMap)
        {
            // A crane is not built on a tile that also has a sarcophagus, the same exclusion
            // TryAddDestructible applies.
            if (config != _crane || tile.HasProp(_sarcophagus))
            {
                return;
            }

            var hp = tile.GetIntValue(_destructibleHealthPoints);
            var hitAnim = tile.GetAnimationValue(_destructibleHitAnim);
            var deathAnim = tile.GetAnimationValue(_destructibleDeathAnim);
            var elevation = GetDestructibleElevation(tile);
            var weapon = tile.GetWeapon(_destructibleWeapon);
            // The box is instantiated and hidden before the Crane is constructed and receives it.
            var box = GetCraneBox();
            var crane = new Crane(tacticMap, hp, hitAnim, deathAnim, elevation, _destructibleApplyDamage, weapon, _destructibleAttackFactory, _destructibleAttackManager, _destructibleAttackPostprocess, _craneConfig, box);
            prop.AddModule(crane);
            SetUpDestructibleDummies(tile, crane);
        }

        /// <summary>
        /// First builds a dummy character carrying the destructible's own weapon and hands it to
        /// the destructible. A fall weapon is added to that same dummy only when one is given and
        /// the tile is not an obstacle. Each weapon is loaded synchronously, and its instantiate
        /// handle is given to the weapon instance.
        /// </summary>
        private void SetUpDestructibleDummies(MsTile tile, Destructible destructible, DummyCharacterInstance prefabOverride = null, WeaponSheet fallWeapon = null)
        {
            var dummy = GetDummy(destructible.Weapon, prefabOverride);
            destructible.SetUp(dummy);

            if (tile.HasProp(_obstacle) || fallWeapon.IsNull())
            {
                return;
            }

            var handle = Addressables.InstantiateAsync(_dummyWeaponRef.RuntimeKey);
            handle.WaitForCompletion();
            var weapon = handle.Result.GetComponent<WeaponInstance>();
            weapon.SetPrefabInstantiateOperation(handle);
            weapon.Init(fallWeapon);
            dummy.BossAddWeapon(weapon);
        }

        /// <summary>
        /// Uses _dummyCharacter unless an override prefab is given. A weapon instance is created
        /// and added only when weaponSheet is set, so a null sheet yields a dummy with no weapon.
        /// </summary>
        private DummyCharacterInstance GetDummy(WeaponSheet weaponSheet, DummyCharacterInstance prefabOverride = null)
        {
            var prefab = _dummyCharacter;
            if (prefabOverride.IsNotNull())
            {
                prefab = prefabOverride;
            }

            var dummy = Instantiate(prefab);
            if (weaponSheet.IsNotNull())
            {
                var handle = Addressables.InstantiateAsync(_dummyWeaponRef.RuntimeKey);
                handle.WaitForCompletion();
                var weapon = handle.Result.GetComponent<WeaponInstance>();
                weapon.SetPrefabInstantiateOperation(handle);
                weapon.Init(weaponSheet);
                dummy.BossAddWeapon(weapon);
            }

            return dummy;
        }

        /// <summary>
        /// Instantiates the crane box prefab synchronously, gives it its own instantiate handle,
        /// and deactivates its GameObject before returning it.
        /// </summary>
        private CharacterAnimPlayer GetCraneBox()
        {
            var handle = Addressables.InstantiateAsync(_craneConfig.BoxPrefab);
            handle.WaitForCompletion();
            var box = handle.Result.GetComponent<CharacterAnimPlayer>();
            box.SetPrefabInstantiateOperation(handle);

            box.SafeSetGameobjectActive(false);
            return box;
        }

        /// <summary>
        /// Destructibles, cannons, cranes and sarcophagi share the obstacle elevation rule.
        /// </summary>
        private int GetDestructibleElevation(MsTile tile)
        {
            return GetObstacleElevation(tile);
        }

        /// <summary>
        /// A tile value of 0 or less falls back to the tile's height. For example, a value of -1
        /// with Size.z 4 gives 4, and a value of 2 gives 2 whatever the size.
        /// </summary>
        private int GetObstacleElevation(MsTile tile)
        {
            var elevation = tile.GetIntValue(_obstacleElevation);
            if (elevation <= 0)
            {
                elevation = tile.Size.z;
            }

            return elevation;
        }
    }
}
