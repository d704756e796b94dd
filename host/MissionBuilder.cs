using System;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Inputs;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace TacticMap.Host
{
    /// <summary>
    /// Builds, in code, the scene of one small mission and the assets it points to, as the engine would load them:
    /// the scene objects are made under an inactive root, wired, then activated together; prefabs stay under an
    /// inactive root. Slots left empty get the project's default asset (DefaultAssets): a slot name is one shared
    /// asset, so the builder wires by hand only the scene objects and the assets that carry data.
    /// </summary>
    public partial class MissionBuilder
    {
        public const string RoomId = "room_yard";
        public const int RoomSize = 8;

        /// <summary>The cells where the player may deploy, and where the enemies stand.</summary>
        public static readonly Vector2Int[] PlayerSpawnCells = { new Vector2Int(1, 1), new Vector2Int(1, 3) };
        public static readonly Vector2Int[] EnemySpawnCells = { new Vector2Int(5, 2), new Vector2Int(6, 5) };

        /// <summary>The cell of the lever, a prop a unit next to it can pull.</summary>
        public static readonly Vector2Int LeverCell = new Vector2Int(2, 6);

        /// <summary>The cell of the jeep, an empty vehicle a unit next to it can enter.</summary>
        public static readonly Vector2Int VehicleCell = new Vector2Int(0, 7);

        /// <summary>The cell of the prisoner a unit next to it can free.</summary>
        public static readonly Vector2Int PrisonerCell = new Vector2Int(4, 7);

        /// <summary>
        /// The two-room mission: the yard's exit squares (on its side towards the next room) and the room behind them,
        /// with the cells of its enemies in that room's own cells.
        /// </summary>
        public const string NextRoomId = "room_depot";
        public const EDirection ExitDirection = EDirection.Up;
        public static readonly Vector2Int[] ExitCells = { new Vector2Int(7, 2), new Vector2Int(7, 3) };
        public static readonly Vector2Int[] NextRoomEnemyCells = { new Vector2Int(4, 3) };

        private readonly string[] _options;
        private readonly bool _withNextRoom;

        private readonly Dictionary<string, ScriptableObject> _assets = new Dictionary<string, ScriptableObject>();
        private Transform _prefabs;
        private Transform _sceneRoot;
        private Mission _mission;
        private Component _view;
        private NodeSelector _nodeSelector;
        private MsTile _floor;

        /// <summary>The default assets the build made for the slots it left empty.</summary>
        public List<string> DefaultAssetsMade { get; private set; }

        /// <summary>
        /// The one-room mission (kill every enemy), or the mission of the options: with --next-room, the two-room
        /// mission, where the yard is left through its exit squares, which reveals the depot and its enemies; the rooms'
        /// own objectives decide it.
        /// </summary>
        public MissionBuilder(params string[] options)
        {
            _options = options;
            _withNextRoom = Has("--next-room") || Has("--timed-room");
        }

        /// <summary>Whether the mission was asked with the option.</summary>
        private bool Has(string option) => Array.IndexOf(_options, option) >= 0;

        /// <summary>The options followed by a value.</summary>
        public static readonly string[] ValueOptions = { "--objective", "--secondary" };

        /// <summary>The value given after the option (--objective TYPE), or null.</summary>
        private string Option(string option)
        {
            var index = Array.IndexOf(_options, option);
            return index >= 0 && index + 1 < _options.Length ? _options[index + 1] : null;
        }

        public Mission Build()
        {
            _mission = new Mission();
            _prefabs = Scene.Object("Prefabs", null, false).transform;
            _sceneRoot = Scene.Object("Scene", null, false).transform;

            BuildGrid();
            BuildData();
            RegisterPresentationAssets();
            BuildRoomPrefab();
            if (_withNextRoom)
            {
                BuildNextRoomPrefab();
            }

            BuildMissionSheet();
            BuildUnits();
            BuildGraph();
            BuildRules();
            BuildFlow();
            BuildRoomRules();
            BuildEventSystem();
            BuildPanels();
            if (Has("--boss"))
            {
                BuildBoss();
            }
            BuildOverlays();
            BuildProps();
            BuildMiners();
            BuildEscort();
            BuildProvocation();
            BuildObjectives();
            BuildGuide();
            BuildRewind();

            WireSceneSingletons();
            var defaults = new DefaultAssets(_assets);
            defaults.Fill(new[] { _prefabs, _sceneRoot });
            LeaveGuideSlotsEmpty();
            DefaultAssetsMade = defaults.Made;
            ClearUnboundSlots();
            ClearOverlayItemReferences();

            _sceneRoot.gameObject.SetActive(true);
            return _mission;
        }

        #region Assets

        /// <summary>
        /// Points the empty slots of the scene's components at the scene's single map objects (the tilemap graph, its
        /// view, the node selector, the camera), as each of those is the one object of its type in the scene.
        /// </summary>
        private void WireSceneSingletons()
        {
            var singletons = new Component[] { _mission.TilemapGraph, _view, _nodeSelector, _mission.TilemapGraph.Camera };
            foreach (var component in _sceneRoot.GetComponentsInChildren<Component>(true))
            {
                for (var type = component.GetType(); type != null && type.Assembly == typeof(TilemapGraph).Assembly; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    {
                        if (!Scene.IsSerialized(field) || field.GetValue(component) != null)
                        {
                            continue;
                        }

                        foreach (var singleton in singletons)
                        {
                            if (field.FieldType.IsInstanceOfType(singleton) && field.FieldType != typeof(Component) && field.FieldType != typeof(MonoBehaviour))
                            {
                                field.SetValue(component, singleton);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The asset of the slot name (a shared value, reference or list, or a data asset such as a characteristic):
        /// every component slot of that name and type points at it.
        /// </summary>
        private T Slot<T>(string slotName) where T : ScriptableObject => (T)Get(typeof(T), slotName);

        private ScriptableObject Slot(string typeName, string slotName) => Get(Scene.FindType(typeName), slotName);

        /// <summary>The project's single asset of the type (the flow manager, a factory, a rule).</summary>
        private T One<T>() where T : ScriptableObject => (T)One(typeof(T));

        private ScriptableObject One(string typeName) => One(Scene.FindType(typeName));

        private ScriptableObject One(Type type)
        {
            if (DefaultAssets.Key(type, "") != type.FullName)
            {
                throw new ArgumentException($"The project holds one {type.Name} per slot, not one in all: name its slot.");
            }

            return Get(type, "");
        }

        private ScriptableObject Get(Type type, string slotName)
        {
            var key = DefaultAssets.Key(type, slotName);
            if (!_assets.TryGetValue(key, out var asset))
            {
                asset = ScriptableObject.CreateInstance(type);
                asset.name = DefaultAssets.Name(type, slotName);
                _assets[key] = asset;
            }

            return asset;
        }

        /// <summary>A shared input action asset, the action the host drives under its name.</summary>
        private InputActionValue Action(string name)
        {
            var value = Slot<InputActionValue>("input " + name);
            if (value.GetValue == null)
            {
                var action = new InputAction(name);
                value.Set(action);
                _mission.Actions[name] = action;
            }

            return value;
        }

        private InputActionValueRef ActionRef(string name) => new InputActionValueRef().Set("_variable", Action(name));

        private TacticMapFlowManager Flow => One<TacticMapFlowManager>();
        private CharacterParty PlayerParty => Slot<CharacterParty>("playerParty");
        private CharacterParty EnemyParty => Slot<CharacterParty>("enemyParty");
        private CharacterInstanceReference SelectedCharacter => Slot<CharacterInstanceReference>("selectedCharacter");

        #endregion

        #region Data

        private CharacterSheet _ranger, _gunner, _grunt;
        private WeaponSheet _rifle, _shotgun, _gruntRifle;
        private EnemySheet _gruntEnemy;
        private SpecialActionProxy _rally, _blast;
        private Rentetor.ValleLia.Vehicles.VehicleSheet _jeep;
        private PrisonerSheet _prisoner;

        private static void SetValues(ScriptableObject sheet, params (Characteristic characteristic, int value)[] values)
        {
            var characteristics = sheet.Get<System.Collections.IDictionary>("_characteristics");
            foreach (var (characteristic, value) in values)
            {
                characteristics[characteristic] = value;
            }
        }

        /// <summary>
        /// The characteristics, the characters of both parties and their weapons.
        /// </summary>
        private void BuildData()
        {
            var health = Slot<Characteristic>("health");
            var damageCharacteristic = Slot<Characteristic>("damage");
            var movement = Slot<Characteristic>("movement");
            var movementAction = Slot<Characteristic>("movementAction");
            var attackAction = Slot<Characteristic>("attackAction");
            var range = Slot<Characteristic>("range");
            var minimumRange = Slot<Characteristic>("minimumRange");
            var hitsPerAttack = Slot<Characteristic>("hitsPerAttack");
            var magazineSize = Slot<Characteristic>("magazineSize");
            var maxAmmo = Slot<Characteristic>("maxAmo");
            var startingAmmo = Slot<Characteristic>("startingAmmo");
            var ammoPerAttack = Slot<Characteristic>("ammoPerAttack");
            var maxVerticalClimb = Slot<Characteristic>("maxVerticalClimb");

            var rifles = Slot<WeaponSystem>("rifles");
            WeaponSheet Weapon(string name, int damage, int minRange, int maxRange)
            {
                var weapon = Scene.Asset<WeaponSheet>(name).Set("_system", rifles);
                SetValues(weapon, (damageCharacteristic, damage), (hitsPerAttack, 1), (minimumRange, minRange), (range, maxRange),
                    (magazineSize, 10), (maxAmmo, 30), (startingAmmo, 10), (ammoPerAttack, 1));
                return weapon;
            }

            _rifle = Weapon("Rifle", 4, 1, 5);
            _shotgun = Weapon("Shotgun", 6, 1, 2);
            _gruntRifle = Weapon("Grunt Rifle", 3, 1, 4);

            CharacterSheet Character(string name, int hitPoints, int moves)
            {
                var sheet = Scene.Asset<CharacterSheet>(name).Set("_prefix", name);
                SetValues(sheet, (health, hitPoints), (movement, moves), (movementAction, 1), (attackAction, 1), (maxVerticalClimb, 2));
                return sheet;
            }

            _ranger = Character("Ranger", 10, 4);
            _gunner = Character("Gunner", 12, 3);
            _grunt = Character("Grunt", 6, 3);

            _gruntEnemy = Scene.Asset<EnemySheet>("Grunt");
            var level = new EnemySheet.Level().Set("_sheet", _grunt).Set("_weapons", new List<WeaponSheet> { _gruntRifle });
            _gruntEnemy.Set("_levels", new List<EnemySheet.Level> { level });

            // The jeep: armour, its own movement and fuel, and a mounted gun its driver fires.
            _jeep = Scene.Asset<Rentetor.ValleLia.Vehicles.VehicleSheet>("Jeep").Set("_prefix", "Jeep")
                .Set("_iconRef", new AssetReferenceAtlasedSprite("jeep icon"));
            Addressables.Register("jeep icon", NewSprite("jeep icon"));
            _jeep.Weapons.Add(Weapon("Mounted Gun", 6, 1, 4));
            SetValues(_jeep, (Slot<Characteristic>("armor"), 10), (Slot<Characteristic>("movementPoints"), 5), (movementAction, 1),
                (Slot<Characteristic>("fuel"), 20), (Slot<Characteristic>("fuelMovementConsumption"), 1));

            // The prisoner held in the yard, and the table of prisoners the mission asks to free.
            _prisoner = Scene.Asset<PrisonerSheet>("Prisoner").Set("_animationPrefix", "Prisoner").Set("_tileKey", "prisoner tile");
            var prisoners = Scene.Asset<PrisonerSheetsTable>("Prisoners").Set("_pows", new List<PrisonerSheet> { _prisoner });
            One("PrisonerFactory").Set("_table", prisoners).Set("_defaultSheet", _prisoner);
            var prisonerTile = Scene.Asset<MsTile>("Prisoner tile");
            prisonerTile.sprite = NewSprite("prisoner tile");
            Addressables.Register("prisoner tile", prisonerTile);

            var slots = One<Rentetor.ValleLia.TacticMap.Weapons.WeaponSlotsConstraints>();
            slots.Set("_slots", new List<Rentetor.ValleLia.TacticMap.Weapons.WeaponSlotsConstraints.Slot>
            {
                new Rentetor.ValleLia.TacticMap.Weapons.WeaponSlotsConstraints.Slot().Set("_id", "primary"),
                new Rentetor.ValleLia.TacticMap.Weapons.WeaponSlotsConstraints.Slot().Set("_id", "secondary"),
            });

            // The Ranger's special action, given by an ability: it targets an ally in line within two cells and spends
            // the unit's action. Its effect comes from the special actions' post-process (BuildFlow): the Ranger's
            // Enthusiasm gives it 3 more cells of movement once it has spent its own.
            _rally = Scene.Asset<SpecialActionProxy>("Rally")
                .Set("_displayName", "Rally")
                .Set("_type", ESpecialActionType.Players)
                .Set("_range", new Vector2Int(1, 2))
                .Set("_crossShape", true);
            var leader = Scene.Asset<Rentetor.ValleLia.Abilities.Ability>("Leader");
            One<AbilitySpecialActionsTable>().Get<System.Collections.IDictionary>("_entries")[leader] = _rally;

            // The squad the player brings: two units, each with its weapon.
            CharacterMissionConfig Config(CharacterSheet sheet, WeaponSheet weapon) => new CharacterMissionConfig
            {
                character = sheet,
                weapons = new List<WeaponMissionConfig> { new WeaponMissionConfig { sheet = weapon, mods = new List<Rentetor.ValleLia.WeaponMods.WeaponModSheet>() } },
                abilities = new List<Rentetor.ValleLia.Abilities.Ability>(),
            };

            // The Gunner's special action: an attack with the equipped weapon, aimed and performed as a special action.
            _blast = Scene.Asset<SpecialActionProxy>("Blast")
                .Set("_displayName", "Blast")
                .Set("_type", ESpecialActionType.Attack);
            var blaster = Scene.Asset<Rentetor.ValleLia.Abilities.Ability>("Blaster");
            One<AbilitySpecialActionsTable>().Get<System.Collections.IDictionary>("_entries")[blaster] = _blast;

            var rangerConfig = Config(_ranger, _rifle);
            rangerConfig.abilities.Add(leader);
            rangerConfig.abilities.Add(Slot<Rentetor.ValleLia.Abilities.Ability>("enthusiasm"));
            var gunnerConfig = Config(_gunner, _shotgun);
            gunnerConfig.abilities.Add(blaster);
            PlayerParty.Set(new List<CharacterMissionConfig> { rangerConfig, gunnerConfig });
            PlayerParty.Set("_team", Scene.Asset<Team>("Players"));
            EnemyParty.Set("_team", Scene.Asset<Team>("Enemies"));
        }

        /// <summary>
        /// The animations of a character, its cursor or its effects, loaded by id: each named animation has a front
        /// and a back facing of a few frames.
        /// </summary>
        private void RegisterAnimations(string id, params string[] names)
        {
            var table = Scene.Asset<CharacterAnimationsTable>(id);
            var animations = new List<MsAnimation>();
            foreach (var name in names)
            {
                var animation = new MsAnimation(name);
                foreach (var orientation in new[] { "Front", "Back" })
                {
                    var oriented = new OrientedMsAnimation(name, orientation);
                    for (int i = 0; i < 4; i++)
                    {
                        oriented.Sprites.Add(NewSprite($"{id} {name} {orientation} {i}"));
                    }

                    animation.OrientedAnims.Add(oriented);
                }

                animations.Add(animation);
            }

            table.Set("_animations", animations);
            Addressables.Register(id, table);
        }

        /// <summary>Registers the effects' animations under id, and adds them to the fx table.</summary>
        private void AddEffects(string id, params string[] names)
        {
            RegisterAnimations(id, names);
            Addressables.LoadAssetAsync<CharacterAnimationsTable>(Rentetor.ValleLia.Fx.FxPlayer.TableId).WaitForCompletion().Get<List<MsAnimation>>("_animations")
                .AddRange(Addressables.LoadAssetAsync<CharacterAnimationsTable>(id).WaitForCompletion().Get<List<MsAnimation>>("_animations"));
        }

        private static Sprite NewSprite(string name)
        {
            var sprite = Sprite.Create(null, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32);
            sprite.name = name;
            return sprite;
        }

        /// <summary>The animations a unit (or a vehicle) plays.</summary>
        private static readonly string[] UnitAnimations = { "idle", "move", "jump", "hit", "death", "attack", "fire", "Victory", "revive" };

        /// <summary>
        /// The assets loaded by key that carry no game data: animations of the units and the cursor, the shadow.
        /// </summary>
        private void RegisterPresentationAssets()
        {
            foreach (var prefix in new[] { "Ranger", "Gunner", "Grunt", "Jeep" })
            {
                RegisterAnimations(prefix, UnitAnimations);
            }

            // The jeep: empty, and with each unit inside (its prefix, then the unit's).
            foreach (var suffix in new[] { "Empty", "Ranger", "Gunner" })
            {
                RegisterAnimations("Jeep" + suffix, UnitAnimations);
            }

            RegisterAnimations("Prisoner", "idle", "liberation", "salute", "teleport");
            RegisterAnimations("selector", "A", "D");
            RegisterAnimations("fx");

            Addressables.Register("shadow", NewSprite("shadow"));
            Slot("ShadowConfigTable", "shadowTable").Set("_defaultRef", new UnityEngine.AddressableAssets.AssetReferenceAtlasedSprite("shadow"));
        }

        #endregion

        #region Room

        /// <summary>
        /// The isometric grid the rooms are placed on; a cell is 1 wide and 0.5 high, as the half-cell offsets of the
        /// scripts imply.
        /// </summary>
        private void BuildGrid()
        {
            var gridObject = Scene.Object("Grid", _sceneRoot);
            var grid = gridObject.Add<Grid>();
            grid.cellLayout = GridLayout.CellLayout.Isometric;
            grid.cellSize = new Vector3(1f, 0.5f, 1f);
            _mission.Grid = grid;
        }

        /// <summary>
        /// World position of the centre of a cell of the room (the room stands at the grid's origin).
        /// </summary>
        private Vector3 CellCenter(int x, int y) => _mission.Grid.GetCellCenterWorld(new Vector3Int(x, y, 0));

        /// <summary>
        /// A room prefab, loaded by its id: a ground layer of floor tiles, RoomSize cells a side, and the room's objective.
        /// </summary>
        private GameObject NewRoom(string id, ERoomOjective objective, out Tilemap tilemap)
        {
            var room = Scene.Object(id, _prefabs);
            room.Add<RoomReveal>();
            room.Add<Room>().Set("_objective", objective);

            var ground = Scene.Object("Ground", room.transform);
            tilemap = ground.Add<Tilemap>();
            ground.Add<TilemapRenderer>();
            ground.Add<RoomTilemap>();
            // The pointer finds the map through this outline of the layer: the diamond its cells cover, with a cell of
            // margin so that what stands raised on an edge cell (a vehicle) is still pointed at.
            var outline = ground.Add<PolygonCollider2D>();
            outline.pathCount = 1;
            outline.SetPath(0, new List<Vector2>
            {
                _mission.Grid.CellToLocal(new Vector3Int(-1, -1, 0)),
                _mission.Grid.CellToLocal(new Vector3Int(RoomSize + 1, -1, 0)),
                _mission.Grid.CellToLocal(new Vector3Int(RoomSize + 1, RoomSize + 1, 0)),
                _mission.Grid.CellToLocal(new Vector3Int(-1, RoomSize + 1, 0)),
            });

            if (_floor == null)
            {
                _floor = Scene.Asset<MsTile>("Floor");
                _floor.sprite = NewSprite("floor");
            }

            for (int x = 0; x < RoomSize; x++)
            {
                for (int y = 0; y < RoomSize; y++)
                {
                    tilemap.SetTile(new Vector3Int(x, y, 0), _floor);
                }
            }

            Addressables.Register(id, room);
            return room;
        }

        /// <summary>A spawn point (or an exit square) of the room on one of its cells.</summary>
        private T Spawn<T>(GameObject room, string name, Vector2Int cell) where T : Component
        {
            var point = Scene.Object(name, room.transform).Add<T>();
            point.transform.position = CellCenter(cell.x, cell.y);
            return point;
        }

        private void EnemySpawn(GameObject room, Vector2Int cell)
        {
            var point = Spawn<EnemySpawnPoint>(room, $"EnemySpawn {cell.x},{cell.y}", cell);
            point.enemySheet = _gruntEnemy;
            point.overridenDirection = EDirection.Down;
        }

        /// <summary>
        /// The yard, where the mission starts: the player's deployment spots, the enemies' spawn points, a lever, a jeep
        /// and a prisoner. In the two-room mission it is left through its exit squares (a unit standing on one completes
        /// it), and its enemies need not all be dead.
        /// </summary>
        private void BuildRoomPrefab()
        {
            var room = NewRoom(RoomId, _withNextRoom ? ERoomOjective.PlayerExit : ERoomOjective.NormalCombat, out var tilemap);
            tilemap.SetTile(new Vector3Int(LeverCell.x, LeverCell.y, 0), BuildLever());

            foreach (var cell in PlayerSpawnCells)
            {
                Spawn<PlayerSpawn>(room, $"PlayerSpawn {cell.x},{cell.y}", cell).overridenDirection = EDirection.Up;
            }

            foreach (var cell in EnemySpawnCells)
            {
                EnemySpawn(room, cell);
            }

            Spawn<VehicleSpawn>(room, "VehicleSpawn", VehicleCell).vehicle = _jeep;
            Spawn<PrisonerSpawn>(room, "PrisonerSpawn", PrisonerCell).sheet = _prisoner;
            if (_withNextRoom)
            {
                foreach (var cell in ExitCells)
                {
                    Spawn<ExitZoneNode>(room, $"Exit {cell.x},{cell.y}", cell).direction = ExitDirection;
                }
            }

            _mission.RoomPrefab = room;
        }

        /// <summary>
        /// The depot, the room behind the yard's exit: its enemies spawn when it is revealed, and it is complete once no
        /// enemy is left. The camera looks at its centre when it is revealed.
        /// </summary>
        private void BuildNextRoomPrefab()
        {
            var room = NewRoom(NextRoomId, ERoomOjective.NormalCombat, out _);
            Spawn<FocusPoint>(room, "FocusPoint", new Vector2Int(RoomSize / 2, RoomSize / 2));
            foreach (var cell in NextRoomEnemyCells)
            {
                EnemySpawn(room, cell);
            }
        }

        /// <summary>
        /// The lever: a tile that makes an obstacle a unit can interact with; pulling it plays its animation, then the
        /// tile of the pulled lever (loaded by key) replaces it.
        /// </summary>
        private MsTile BuildLever()
        {
            var obstacle = Slot<PropModuleConfig>("obstacle");
            var pulled = Scene.Asset<MsTile>("Lever (pulled)").Set("_props", new List<PropModuleConfig> { obstacle });
            pulled.sprite = NewSprite("lever pulled");
            Addressables.Register("lever_pulled", pulled);

            var frames = new List<Sprite> { NewSprite("lever 0"), NewSprite("lever 1"), NewSprite("lever 2") };
            var lever = Scene.Asset<MsTile>("Lever")
                .Set("_props", new List<PropModuleConfig> { Slot<PropModuleConfig>("interactible"), obstacle });
            lever.sprite = NewSprite("lever");
            Parameter(lever, "interactibleAnim", "animation", frames);
            Parameter(lever, "interactibleFallback", "tileRef", new AssetReferenceT<MsTile>("lever_pulled"));
            return lever;
        }

        /// <summary>
        /// The mission: one room, and killing every enemy as its main objective; or the yard, then the depot through
        /// the yard's exit, with no main objective, so that the rooms' objectives decide it (the mission is won once
        /// the last room is complete).
        /// </summary>
        private void BuildMissionSheet()
        {
            var sheet = Scene.Asset<MissionSheet>(_withNextRoom ? "Mission Yard and Depot" : "Mission Yard");
            var pool = new MissionRoomPool().Set("_id", "yard").Set("_roomIds", new List<string> { RoomId });
            var pools = new List<MissionRoomPool> { pool };
            if (_withNextRoom)
            {
                var transition = new MissionRoomPool.Transition { direction = ExitDirection, nextPoolId = "depot" };
                pool.Set("_transitions", new List<MissionRoomPool.Transition> { transition });
                pools.Add(new MissionRoomPool().Set("_id", "depot").Set("_roomIds", new List<string> { NextRoomId }));
            }

            sheet.Set("_pools", pools);
            sheet.Set("_direction", EDirection.Down);

            var objective = Scene.Asset<MissionObjective>("Kill all enemies").Set("_objectiveType", Slot<MissionObjectiveType>("killAllEnemies"));
            sheet.Set("_objectives", _withNextRoom ? new List<MissionObjective>() : new List<MissionObjective> { objective });

            // The secondary objective: free every prisoner of the mission's table (a count of 0 asks for all of them).
            var freePrisoners = Scene.Asset<MissionObjective>("Free the prisoners").Set("_objectiveType", Slot<MissionObjectiveType>("freePrisoners"));
            sheet.Set("_secondaryObjectives", new List<MissionObjective> { freePrisoners });

            Slot<MissionSheetReference>("selectedMission").SetObject(sheet);
            Slot<MissionSheetReference>("mission").SetObject(sheet);
        }

        #endregion

        #region Units

        /// <summary>
        /// The prefab every unit is made from (the instance, its modules and its view) and the weapon prefab.
        /// </summary>
        private void BuildUnits()
        {
            var weaponPrefab = Scene.Object("WeaponInstance", _prefabs);
            weaponPrefab.Add<WeaponInstance>();

            var unit = Scene.Object("CharacterInstance", _prefabs);
            var view = AddCharacterView(unit);
            var shadowObject = Scene.Object("Shadow", unit.transform);
            view.Set("_shadow", shadowObject.Add("CharacterShadow").Set("_renderer", shadowObject.Add<SpriteRenderer>()));
            Slot("CharacterMovementConfiguration", "moveConfiguration").Set("_moveSpeed", 4f);

            var instance = unit.Add<CharacterInstance>();
            var movement = unit.Add("CharacterMovement").Set("_view", view);
            var attack = unit.Add("CharacterAttack").Set("_view", view).Set("_weaponPrefab", weaponPrefab.GetComponent<WeaponInstance>());
            var statuses = unit.Add<CharacterStatuses>().Set("_characterInstance", instance);
            var controller = unit.Add("CharacterInstanceController").Set("_trigger", unit.Add<Rentetor.Tools.Controls.CustomEventTrigger>());
            instance.Set("_movementModule", movement)
                .Set("_attackModule", attack)
                .Set("_statusesModule", statuses)
                .Set("_controller", controller)
                .Set("_view", view)
                .Set("_playerMoveConfig", Slot("CharacterMovementConfiguration", "moveConfiguration"))
                .Set("_enemyMoveConfig", Slot("CharacterMovementConfiguration", "moveConfiguration"));

            BuildVehiclePrefab(weaponPrefab.GetComponent<WeaponInstance>());
            BuildPrisonerPrefab();

            Addressables.Register("CharacterInstance", unit);
            One<CharacterInstanceFactory>().Set("_characterInstancePrefab", new AssetReferenceGameObject("CharacterInstance"));
            One("UnitsRangeCache").Set("_dummyPrefab", instance);
        }

        /// <summary>
        /// The jeep's prefab, loaded by the vehicle factory for its sheet: a view, and its own movement and attack modules
        /// that its driver uses.
        /// </summary>
        private void BuildVehiclePrefab(WeaponInstance weaponPrefab)
        {
            var jeep = Scene.Object("Jeep", _prefabs);
            var view = AddCharacterView(jeep);
            jeep.Add<VehicleInstance>()
                .Set("_view", view)
                .Set("_movementModule", jeep.Add("CharacterMovement").Set("_view", view))
                .Set("_attackModule", jeep.Add("CharacterAttack").Set("_view", view).Set("_weaponPrefab", weaponPrefab));

            Addressables.Register("Jeep prefab", jeep);
            One("VehicleInstanceFactory").Get<System.Collections.IDictionary>("_entriesRef")[_jeep] = new AssetReferenceGameObject("Jeep prefab");
        }

        /// <summary>
        /// The prisoner's prefab, loaded by the prisoner factory: a view that plays its animations.
        /// </summary>
        private void BuildPrisonerPrefab()
        {
            var prisoner = Scene.Object("Prisoner", _prefabs);
            prisoner.Add<PrisonerInstance>().Set("_view", AddCharacterView(prisoner));

            Addressables.Register("Prisoner prefab", prisoner);
            One("PrisonerFactory").Set("_prisonerPrefabRef", new AssetReferenceGameObject("Prisoner prefab"));
        }

        #endregion

        #region Graph

        /// <summary>
        /// The map: the graph built from the rooms' tilemaps, its view and the camera.
        /// </summary>
        private void BuildGraph()
        {
            var roomPrefab = Scene.Object("TacticMapRoom", _prefabs);
            var tacticMapRoom = roomPrefab.Add<TacticMapRoom>();
            One<TacticMapFactory>().Set("_roomPrefab", tacticMapRoom);

            var graphObject = Scene.Object("TilemapGraph", _sceneRoot);
            var tilemapGraph = graphObject.Add<TilemapGraph>();
            _mission.TilemapGraph = tilemapGraph;
            BuildView(graphObject.transform);

            var cameraRig = Scene.Object("TacticMapCamera", _sceneRoot);
            var cameraObject = Scene.Object("Main Camera", cameraRig.transform);
            cameraObject.tag = "MainCamera";
            var camera = cameraObject.Add<Camera>();
            var pixelPerfect = cameraObject.Add<PixelPerfectCamera>();
            var tacticCamera = cameraRig.Add<Rentetor.ValleLia.TacticMap.Cameras.TacticMapCamera>()
                .Set("_camera", camera)
                .Set("_pixelPerfectCamera", pixelPerfect)
                .Set("_target", cameraRig.transform)
                .Set("_selector", _nodeSelector);
            _mission.Camera = camera;

            tilemapGraph.Set("_view", _view)
                .Set("_grid", _mission.Grid)
                .Set("_roomPrefab", tacticMapRoom)
                .Set("_camera", tacticCamera);
        }

        /// <summary>
        /// A dummy unit on the object, with the modules of a unit: what a boss or a prop arms with its weapon to fire it,
        /// and the user of a strategic asset.
        /// </summary>
        private static DummyCharacterInstance AddDummy(GameObject dummy, WeaponInstance weaponPrefab = null)
        {
            var view = AddCharacterView(dummy);
            var instance = dummy.Add<DummyCharacterInstance>();
            instance.Set("_movementModule", dummy.Add("CharacterMovement").Set("_view", view))
                .Set("_attackModule", dummy.Add("CharacterAttack").Set("_view", view).Set("_weaponPrefab", weaponPrefab))
                .Set("_statusesModule", dummy.Add<CharacterStatuses>().Set("_characterInstance", instance))
                .Set("_view", view);
            return instance;
        }

        /// <summary>
        /// A character's view on a prefab: its sprite renderer under a "Renderers" child, played by an animation player,
        /// sorted as a group and given its depth.
        /// </summary>
        private static CharacterInstanceView AddCharacterView(GameObject owner)
        {
            var renderers = Scene.Object("Renderers", owner.transform);
            var spriteRenderer = renderers.Add<SpriteRenderer>();
            return owner.Add<CharacterInstanceView>()
                .Set("_renderersRoot", renderers.transform)
                .Set("_sortingGroup", owner.Add<UnityEngine.Rendering.SortingGroup>())
                .Set("_spriteRenderer", spriteRenderer)
                .Set("_animPlayer", renderers.Add<CharacterAnimPlayer>().Set("_renderer", spriteRenderer))
                .Set("_characterDepth", owner.Add<Rentetor.Rendering.CharacterDepth>().Set("_renderers", new List<SpriteRenderer> { spriteRenderer }));
        }

        /// <summary>
        /// The map's feedback: a view with its painters (movement range, path, attack range and area), each drawing
        /// pooled tile markers; and the node selector, which turns the pointer into the hovered node.
        /// </summary>
        private void BuildView(Transform parent)
        {
            var viewObject = Scene.Object("TacticMapView", parent);
            _view = viewObject.Add("TacticMapView");

            var feedbackPrefab = Scene.Object("TileFeedback", _prefabs);
            var feedbackRenderer = feedbackPrefab.Add<SpriteRenderer>();
            var sortingGroup = feedbackPrefab.Add<UnityEngine.Rendering.SortingGroup>();
            var feedback = feedbackPrefab.Add("TileFeedback")
                .Set("_renderer", feedbackRenderer)
                .Set("_sortingGroup", sortingGroup)
                .Set("_virtualBaseSorting", sortingGroup);

            // Painters of one layer share a list of the nodes they claimed, so that two of them never draw on the same
            // tile; each layer has its own list.
            var excludes = new List<NodeListValue>();
            Component Painter(string typeName, string layer)
            {
                var painterObject = Scene.Object(typeName, viewObject.transform);
                var painter = painterObject.Add(typeName);
                var pooler = painter.Get("_pooler");
                pooler.Set("_prefab", feedback);
                pooler.Set("_root", painterObject.transform);
                var exclude = Slot<NodeListValue>(layer + "Exclude");
                painter.Set("_exclude", exclude);
                if (!excludes.Contains(exclude))
                {
                    excludes.Add(exclude);
                }

                return painter;
            }

            var surgeDrawer = Painter("MovementRangeSurgeView", "surge");
            var movementRange = Painter("MovementRangeView", "range")
                .Set("_surgeDrawer", surgeDrawer)
                .Set("_playerMaterial", new Material { name = "Player range" })
                .Set("_enemyMaterial", new Material { name = "Enemy range" })
                .Set("_surgeMaterial", new Material { name = "Surge" })
                .Set("_surgeSprites", new List<Sprite> { NewSprite("range"), NewSprite("range surge 1"), NewSprite("range surge 2"), NewSprite("range surge 3") });
            _mission.RangePainters.Add(movementRange);
            _mission.RangePainters.Add(surgeDrawer);
            var path = Painter("PathView", "path");
            var specialAction = Painter("SpecialActionRangeView", "specialAction");
            specialAction.Get("_rangeView").Set("_sprite", NewSprite("action range"));
            specialAction.Get("_validTargetView").Set("_sprite", NewSprite("action target"));
            _mission.ActionPainters.Add(specialAction);
            var attackRange = Painter("AttackRangeView", "attack");
            attackRange.Get("_view").Set("_sprite", NewSprite("attack range"));
            var aoe = Painter("AoeView", "attackArea");
            aoe.Get("_view").Set("_sprite", NewSprite("attack area"));
            _mission.AttackPainters.Add(attackRange);
            _mission.AttackPainters.Add(aoe);
            aoe.Set("_specialActionRange", specialAction);

            _view.Set("_excludes", excludes)
                .Set("_painters", new[] { movementRange })
                .Set("_paths", new[] { path })
                .Set("_attacks", new[] { attackRange, aoe })
                .Set("_currentPathReference", Slot("PathContextReference", "currentPathReference"))
                .Set("_specialAction", specialAction);

            // Plays the weapons' projectiles and impacts.
            var projectiles = Scene.Object("ProjectilePlayer", parent);
            var projectilePlayer = projectiles.Add<ProjectilePlayer>();
            var projectilePrefab = Scene.Object("Projectile", _prefabs);
            var projectileRenderer = projectilePrefab.Add<SpriteRenderer>();
            var projectilePooler = projectilePlayer.Get("_pooler");
            projectilePooler.Set("_prefab", projectilePrefab.Add<ProjectileInstance>()
                .Set("_renderer", projectileRenderer)
                .Set("_animPlayer", projectilePrefab.Add<CharacterAnimPlayer>().Set("_renderer", projectileRenderer)));
            projectilePooler.Set("_root", projectiles.transform);

            var selectorObject = Scene.Object("NodeSelector", parent);
            var cursor = Scene.Object("Cursor", selectorObject.transform);
            var cursorRenderer = cursor.Add<SpriteRenderer>();
            var cursorPlayer = cursor.Add<CharacterAnimPlayer>().Set("_renderer", cursorRenderer);
            var superposition = selectorObject.Add<NodeSuperpositionView>();
            _nodeSelector = selectorObject.Add<NodeSelector>()
                .Set("_tilemapGraph", _mission.TilemapGraph)
                .Set("_selector", cursorPlayer)
                .Set("_superposition", superposition)
                .Set("_elevation", selectorObject.Add<SpriteRenderer>())
                .Set("_pointSelector", ActionRef("Point"))
                .Set("_moveSelector", ActionRef("MoveSelector"));
        }

        #endregion

        #region Rules

        /// <summary>
        /// The rules the flow runs: how paths and attacks are computed and applied.
        /// </summary>
        private void BuildRules()
        {
            var pathFactory = Slot<PathFactory>("pathFactory").Set("_graphComputers", new[]
            {
                One("BlockNodesOccupiedByAgentsGraphComputer"),
                One("BlockNodesOccupiedByObstaclesGraphComputer"),
                One("BlockNodesOccupiedByVehiclesGraphComputer"),
                One("BlockNodesOccupiedByPrisonersGraphComputer"),
                One("BlockEdgesClimbGraphComputer").Set("_verticalClimb", Slot<Characteristic>("maxVerticalClimb")),
            });
            pathFactory.Set("_pathComputers", new[]
            {
                One("InsertIntermediateNodesPathComputer"),
                One("JumpPathComputer"),
                One("StraightLinePathComputer"),
            });
            foreach (var slot in new[] { "bonusPathFactory", "aiPathFactory" })
            {
                Slot<PathFactory>(slot).Set("_graphComputers", pathFactory.Get("_graphComputers")).Set("_pathComputers", pathFactory.Get("_pathComputers"));
            }

            var attackFactory = Slot<AttackFactory>("attackFactory").Set("_computers", new[]
            {
                One("RangeComputer"),
                One("AoeComputer"),
                One("TargetsDataComputer"),
                One("HitsComputer"),
            });
            Slot<AttackFactory>("aiAttackFactory").Set("_computers", attackFactory.Get("_computers"));
            Slot<AttackFactory>("factory").Set("_computers", attackFactory.Get("_computers"));

            // The enemies' behaviour, wherever the project points at its AI table.
            var ai = Scene.Asset<NearestTargetAiTable>("Enemy AI")
                .Set("_pathFactory", Slot<PathFactory>("aiPathFactory"))
                .Set("_attackFactory", Slot<AttackFactory>("aiAttackFactory"));
            _assets[DefaultAssets.Key(typeof(AbstractAiTable), "")] = ai;

            // What follows a turn's start, a walk or an attack: the dead are cleared and the units' ranges computed again.
            var recompute = One("RecomputeUnitsRangeCacheFlowPostProcessor");
            var cleanCorpses = One("CleanCorpsesFlowPostProcessor");
            Slot<FlowPostProcess>("turnStart").Set("_postProcessors", new[] { cleanCorpses, recompute });
            // After a special action, an interaction or an undone move: the same, as these change who stands where and
            // what a unit can still do.
            Slot<FlowPostProcess>("afterAction").Set("_postProcessors", new[] { cleanCorpses, recompute });

            ScriptableObject AfterAttack(ScriptableObject processor) => Scene.Asset("FlowAttackPostProcessor", "After attack " + processor.name).Set("_flowPostprocessor", processor);
            ScriptableObject AfterPath(ScriptableObject processor) => Scene.Asset("FlowPathPostProcessor", "After path " + processor.name).Set("_flowPostprocessor", processor);
            var afterAttack = Slot<AttackPostProcess>("afterAttack").Set("_postProcessors", new[] { AfterAttack(cleanCorpses), AfterAttack(recompute) });
            var afterPath = Slot<PathPostProcess>("afterPath").Set("_postProcessors", new[] { AfterPath(cleanCorpses), AfterPath(recompute) });
            Slot<AttackPostProcess>("postProcess").Set("_postProcessors", afterAttack.Get("_postProcessors"));
            Slot<AttackPostProcess>("attackPostProcess").Set("_postProcessors", afterAttack.Get("_postProcessors"));
            Slot<PathPostProcess>("postProcess").Set("_postProcessors", afterPath.Get("_postProcessors"));
            Slot<PathPostProcess>("pathPostProcess").Set("_postProcessors", afterPath.Get("_postProcessors"));
        }

        #endregion

        #region Flow

        /// <summary>
        /// The flow: its states (controllers), the activators that lead from one to the next and the transitions they
        /// run on the way.
        /// </summary>
        private void BuildFlow()
        {
            _mission.Flow = Flow;
            _mission.PlayerParty = PlayerParty;
            _mission.EnemyParty = EnemyParty;
            _mission.SelectedCharacter = SelectedCharacter;
            _mission.Evaluator = One<MissionObjectiveEvaluator>();
            _mission.ObjectiveFormatter = Slot<Rentetor.ValleLia.Missions.UI.MissionObjectiveFormatter>("objectiveFormatter");
            _mission.Vehicles = Slot<VehicleInstanceList>("vehicleList");
            _mission.Prisoners = Slot<PrisonerInstanceList>("prisonerList");
            _mission.HoveredNode = Slot<NodeReference>("hoveredNode");
            _mission.PathReference = (PathContextReference)Slot("PathContextReference", "pathReference");
            // The objective's text, read from the string tables.
            UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.AddTable("Objectives").AddEntry("KillAllEnemies", "Kill all the enemies");
            var killAllEnemies = Scene.Asset("KillAllEnemiesObjectiveComputer", "KillAllEnemiesObjectiveComputer")
                .Set("_localizedDescription", new Rentetor.Tools.Localization.LocalizedStringHandler("Objectives", "KillAllEnemies"));
            UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.AddTable("Objectives").AddEntry("FreePrisoners", "Free the prisoners");
            var count = Slot("LocalizeVariableDescription", "powsCountDescription").Set("_smartKey", "count");
            var freePrisoners = Scene.Asset("FreePrisonersObjectiveComputer", "FreePrisonersObjectiveComputer")
                .Set("_freePrisoners", Slot<MissionObjectiveType>("freePrisoners"))
                .Set("_prisonerObjectif", One("PrisonerFactory").Get("_table"))
                .Set("_powsCountDescription", count)
                .Set("_localizedDescription", new Rentetor.Tools.Localization.LocalizedStringHandler("Objectives", "FreePrisoners"));
            _mission.Evaluator.Set("_computers", new[] { killAllEnemies, freePrisoners });
            // The narrator's reaction to a secondary objective completed: it has no lines here, so it says nothing.
            _mission.Evaluator.Set("_secondaryObjectiveCompletedMargaretReaction", Scene.Asset("MargaretExtraCoinReaction", "No reaction"));

            var flowRoot = Scene.Object("Flow", _sceneRoot).transform;
            var ui = Scene.Object("UI", _sceneRoot).transform;
            _mission.Ui = ui;

            // The states: the player's (idle, deployment, movement, attack), the check after each action, the enemy's
            // turn and the end.
            var idle = State("Idle", "IdleController", flowRoot, true);
            idle.Set("_allowCharacterSelectOnClick", true);
            var placeUnits = State("PlaceUnits", "PlacePlayerUnitsController", flowRoot, false);
            var movement = State("Movement", "MovementController", flowRoot, false);
            movement.Set("_allowCharacterSelectOnClick", true);
            var attack = State("Attack", "AttackController", flowRoot, false);
            attack.Set("_prepareGraph", new List<ScriptableObject>());
            // After an action: the mission may be decided; this idle state reads a selection nobody makes, so it
            // hands over at once.
            var check = State("Check", "IdleController", flowRoot, false);
            check.Set("_selectedCharacterInstance", Slot<CharacterInstanceReference>("actionCheck"));
            var enemyTurn = State("EnemyTurn", "AiController", flowRoot, false);
            var specialAction = State("SpecialAction", "SpecialActionController", flowRoot, false);
            specialAction.Set("_attackController", attack)
                .Set("_specialActionAttackController", specialAction.gameObject.Add("SpecialActionAttackController"))
                .Set("_specialActionChainedAttacksController", specialAction.gameObject.Add("SpecialActionChainedAttacksController"))
                .Set("_specialActionCharacterAndNodeController", specialAction.gameObject.Add("SpecialActionCharacterAndNodeController"));
            // The interactions, each a state of its own with the condition of its target: a prop, a vehicle to enter, a
            // cell to leave the vehicle onto, a prisoner. Idle and movement hand a click to the first that accepts it.
            var interact = State("Interact", "InteractController", flowRoot, false);
            interact.Set("_canInteract", Slot("CanUseInteractible", "canInteract"));
            var enterVehicle = State("EnterVehicle", "InteractController", flowRoot, false);
            // A unit climbs into or out of a vehicle as high as it climbs anywhere.
            enterVehicle.Set("_canInteract", Slot("CanEnterVehicle", "canEnterVehicle").Set("_verticalClimb", Slot<Characteristic>("maxVerticalClimb")));
            var exitVehicle = State("ExitVehicle", "InteractController", flowRoot, false);
            exitVehicle.Set("_canInteract", Slot("CanExitVehicle", "canExitVehicle").Set("_verticalClimb", Slot<Characteristic>("maxVerticalClimb")));
            var rescuePrisoner = State("RescuePrisoner", "InteractController", flowRoot, false);
            rescuePrisoner.Set("_canInteract", Slot("CanRescuePrisoner", "canRescuePrisoner"));
            var interactions = (StateController)Scene.Object("Interactions", flowRoot).Add("InteractController");
            interactions.enabled = false;
            State(interactions);
            interactions.Set("_subInteractions", new List<Component> { interact, enterVehicle, exitVehicle, rescuePrisoner });
            idle.Set("_interaction", interactions);
            movement.Set("_interaction", interactions);
            var end = State("End", "CharacterSelectionController", flowRoot, false);

            // The ways between them.
            var activators = Scene.Object("Activators", flowRoot).transform;

            var startButton = Scene.Object("StartButton", ui).Add<LButton>();
            _mission.LButtons["start"] = startButton;
            var endTurnButton = Scene.Object("EndTurnButton", ui).Add<Button>();
            _mission.Buttons["endturn"] = endTurnButton;

            var spriteTextObject = Scene.Object("Banner", ui);
            var glyph = Scene.Object("Glyph", _prefabs).Add<Image>();
            var banner = spriteTextObject.Add<SpriteText>().Set("_glyphPrefab", glyph);

            var first = Activator(activators, "FirstPlayerTurnActivator", placeUnits, idle);
            Transition(first, "ComputeMissionGraph").Set("_graph", _mission.TilemapGraph);
            Transition(first, "SetupPlayerSpawnPointsTransition");

            var startMission = Activator(activators, "StartMissionActivator", idle, placeUnits).Set("_button", startButton);
            Transition(startMission, "SetupPlayerSpawnPointsTransition").Set("_clear", true);
            Transition(startMission, "StartMission").Set("_graph", _mission.TilemapGraph);
            Transition(startMission, "NewTurn");
            TurnStart(startMission);

            StateActivator EndMission(string name, bool victory)
            {
                var activator = Activator(activators, victory ? "VictoryActivator" : "DefeatActivator", end, idle, check, enemyTurn);
                var text = (TransitionView)activator.gameObject.Add("SpriteTextTransition");
                text.Set("_text", name).Set("_spriteText", banner);
                Transition(activator, "EndMission").Set("_spriteText", text).Set("_isVictory", victory);
                return activator;
            }

            EndMission("VICTORY", true);
            EndMission("DEFEAT", false);

            // Any change of the selection while moving or aiming goes back to idle first (no selection left: the player
            // picks another unit there), so it is listed before the activators that follow a new selection.
            Activator(activators, "SelectCharacterActivator", idle, movement, attack);
            var toMovement = Activator(activators, "MovementActivator", movement, idle, movement, attack).Set("_undoMovementAction", ActionRef("Undo"));
            Transition(toMovement, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("afterAction"));
            Activator(activators, "AttackActivator", attack, idle, movement, attack).Set("_attackModeButtonAction", ActionRef("Attack"));

            // The special action: chosen with its own input, aimed like an attack, then performed.
            var toSpecialAction = Activator(activators, "SpecialActionsActivator", specialAction, idle, movement, attack)
                .Set("_attackModeButtonAction", ActionRef("Special"));
            Transition(toSpecialAction, "PrepareSpecialAction");
            specialAction.Get<List<StateActivator>>("_activators").Insert(0, idle.Get<List<StateActivator>>("_activators").Find(a => a.name == "SelectCharacterActivator"));
            var performSpecialAction = Activator(activators, "ExitMission", check, specialAction);
            performSpecialAction.name = "PerformSpecialAction";
            var performSpecialAttack = (TransitionView)performSpecialAction.gameObject.Add("PerformAttack");
            // What follows any special action: the user's abilities that react to it (Enthusiasm: bonus movement).
            var afterSpecialAction = Slot<SpecialActionPostProcess>("postProcess")
                .Set("_postProcessors", new[] { One("EnthusiasmSaPostProcessor") });
            Transition(performSpecialAction, "PerformSpecialAction")
                .Set("_postProcess", afterSpecialAction)
                .Set("_performAttack", performSpecialAttack)
                .Set("_uiAnimation", BuildSpecialActionBanner(ui));
            Transition(performSpecialAction, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("afterAction"));
            idle.Set("_deselectAction", ActionRef("Deselect"));

            var endTurn = Activator(activators, "EndTurnActivator", enemyTurn, idle, movement, attack);
            Transition(endTurn, "EndPartyTurn");
            // The steps of the player's turn's end (the escort's walk, the timed rooms), before the enemies act.
            Transition(endTurn, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("turnEnd"));
            endTurnButton.onClick.AddListener(endTurn.RequestNextState);

            var performMovement = Activator(activators, "ExitMission", check, movement);
            performMovement.name = "PerformMovement";
            Transition(performMovement, "PerformMovement");

            // Interacting with a prop: the interaction, asked from idle or movement, enters its state; once the unit and
            // the prop make a valid interaction, it is performed.
            var toInteract = Activator(activators, "PublicStateActivator", interact, idle, movement);
            toInteract.name = "Interact";
            interact.Set("_interactActivator", toInteract);
            var performInteraction = Activator(activators, "ExitMission", check, interact);
            performInteraction.name = "PerformInteraction";
            performInteraction.Set("_conditions", new List<ScriptableObject> { Scene.Asset("CanUseTargettingInteractible", "CanUseTargettingInteractible") });
            Transition(performInteraction, "PerformUseInteractible");
            Transition(performInteraction, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("afterAction"));
            Slot<Values.BoolValue>("consumeActionPoint").Set(true);
            Activator(activators, "ExitMission", idle, interact).name = "LeaveInteraction";

            // Entering the vehicle next to the unit, leaving it onto a free cell next to it, rescuing a prisoner next to
            // the unit: asked and performed the same way.
            void Interaction(StateController state, string conditionType, string slot, string performType)
            {
                var toState = Activator(activators, "PublicStateActivator", state, idle, movement);
                toState.name = "To" + state.name;
                state.Set("_interactActivator", toState);
                var perform = Activator(activators, "ExitMission", check, state);
                perform.name = performType;
                perform.Set("_conditions", new List<ScriptableObject> { Slot(conditionType, slot) });
                Transition(perform, performType);
                Transition(perform, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("afterAction"));
                Activator(activators, "ExitMission", idle, state).name = "Leave" + state.name;
            }

            Interaction(enterVehicle, "CanEnterVehicle", "canEnterVehicle", "PerformEnterVehicle");
            Interaction(exitVehicle, "CanExitVehicle", "canExitVehicle", "PerformExitVehicle");
            Interaction(rescuePrisoner, "CanRescuePrisoner", "canRescuePrisoner", "PerformRescuePrisoner");

            var performAttack = Activator(activators, "ExitMission", check, attack);
            performAttack.name = "PerformAttack";
            Transition(performAttack, "PerformAttack");

            Activator(activators, "ExitMission", idle, check).name = "BackToIdle";

            var newTurn = Activator(activators, "EndPartyTurnActivator", idle, enemyTurn);
            Transition(newTurn, "NewTurn");
            TurnStart(newTurn);
        }

        /// <summary>
        /// The banner shown while a special action plays: a canvas with the unit's portrait and the action's images.
        /// </summary>
        private Component BuildSpecialActionBanner(Transform ui)
        {
            var bannerObject = new GameObject("SpecialActionBanner", typeof(RectTransform));
            bannerObject.transform.SetParent(ui, false);
            bannerObject.Add<Canvas>();
            Image Part(string name)
            {
                var part = new GameObject(name, typeof(RectTransform));
                part.transform.SetParent(bannerObject.transform, false);
                return part.Add<Image>();
            }

            // What the banner shows: the unit's portrait and background, the banner's frames, the weapon system's.
            AssetReferenceAtlasedSprite Sprite(string key)
            {
                Addressables.Register(key, NewSprite(key));
                return new AssetReferenceAtlasedSprite(key);
            }

            object Anim(params string[] frames)
            {
                var anim = System.Activator.CreateInstance(Scene.FindType("Rentetor.ValleLia.TacticMap.SaUiAnim"), true);
                return anim.Set("spritesRef", frames.Select(Sprite).ToList());
            }

            var table = Slot("SpecialActionUiAnimationConfigTable", "configTable");
            var tableType = table.GetType();
            object Entry(string pairType, object key, object value)
            {
                var entry = System.Activator.CreateInstance(tableType.GetNestedType(pairType, System.Reflection.BindingFlags.NonPublic), true);
                return entry.Set("_key", key).Set("_value", value);
            }

            var rifles = Slot<WeaponSystem>("rifles");
            var systemHandle = new WeaponSystemHandle().Set("_id", rifles.UniqueId);
            object Portrait(string key)
            {
                var offset = System.Activator.CreateInstance(tableType.GetNestedType("TransformationOffset")).Set("scale", Vector2.one);
                return System.Activator.CreateInstance(tableType.GetNestedType("SpriteConfig"))
                    .Set("spriteRef", Sprite(key))
                    .Set("system", rifles)
                    .Set("offset", offset);
            }

            table.Set("_bannerAnim", Anim("sa_banner_0", "sa_banner_1", "sa_banner_2"))
                .Set("_portraits", new[] { Entry("CharacterPortrait", _ranger, Portrait("sa_portrait")) })
                .Set("_backgrounds", new[] { Entry("CharacterPortrait", _ranger, Portrait("sa_background")) })
                .Set("_weaponSystemAnims", new[] { Entry("WeaponSystemAnim", systemHandle, Anim("sa_weapon_0", "sa_weapon_1")) })
                .Set("_portraitMaskAnim", new[] { Entry("WeaponSystemAnim", systemHandle, Anim("sa_mask_0", "sa_mask_1")) });

            return bannerObject.Add("SpecialActionUiAnimation")
                .Set("_banner", Part("Banner"))
                .Set("_weapon", Part("Weapon"))
                .Set("_portrait", Part("Portrait"))
                .Set("_portraitMask", Part("PortraitMask"))
                .Set("_additional", Part("Additional"))
                .Set("_background", Part("Background"));
        }

        private void TurnStart(StateActivator activator)
        {
            Transition(activator, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("turnStart"));
        }

        private StateController State(string name, string typeName, Transform parent, bool enabled)
        {
            var gameObject = Scene.Object(name, parent);
            var state = (StateController)gameObject.Add(typeName);
            state.enabled = enabled;
            State(state);
            _mission.States[name] = state;
            return state;
        }

        /// <summary>A map controller's view, selector, camera and inputs.</summary>
        private void State(Component state)
        {
            if (Scene.FindType("BaseTacticMapController").IsInstanceOfType(state))
            {
                state.Set("_tilemapGraph", _mission.TilemapGraph)
                    .Set("_view", _view)
                    .Set("_nodeSelector", _nodeSelector)
                    .Set("_camera", _mission.TilemapGraph.Camera)
                    .Set("_submitAction", ActionRef("Submit"))
                    .Set("_cancelAction", ActionRef("Cancel"));
            }
        }

        /// <summary>
        /// An activator, on its own object, listed by each state it leads out of.
        /// </summary>
        private StateActivator Activator(Transform parent, string typeName, StateController to, params StateController[] from)
        {
            var activator = (StateActivator)Scene.Object(typeName, parent).Add(typeName);
            activator.Set("_nextState", to);
            foreach (var state in from)
            {
                state.Get<List<StateActivator>>("_activators").Add(activator);
            }

            return activator;
        }

        private TransitionView Transition(StateActivator activator, string typeName)
        {
            var transition = (TransitionView)activator.gameObject.Add(typeName);
            activator.Get<List<TransitionView>>("_transitions").Add(transition);
            return transition;
        }

        #endregion
    }
}
