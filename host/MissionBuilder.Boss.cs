using System.Collections.Generic;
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
using UnityEngine.Tilemaps;

namespace TacticMap.Host
{
    /// <summary>
    /// The boss mission (--boss): the yard holds Aeshi Nero instead of its Grunts, and an Aeshi Nero cannon a unit next
    /// to it can fire at the boss; killing the boss wins. On its turn the boss bites, fires missiles or charges its
    /// laser, which fires the next turn (its boss table).
    /// </summary>
    public partial class MissionBuilder
    {
        /// <summary>The cell of the boss's node; its body covers the 2x2 cells from there.</summary>
        public static readonly Vector2Int BossCell = new Vector2Int(5, 4);

        /// <summary>The cell of the cannon, which fires along +y (Right) at what stands in its line: the boss.</summary>
        public static readonly Vector2Int CannonCell = new Vector2Int(5, 1);

        public const int BossHealth = 24;

        /// <summary>The seed of the engine's random in the boss mission.</summary>
        public const int BossSeed = 4;

        private BossSheet _boss;
        private BossModuleSheet _bossHead;
        private WeaponSheet _bite, _missiles, _deathRay, _cannon;

        /// <summary>
        /// Turns the built yard into the boss's room: its Grunts stay away, the boss's spawn and the cannon join it, the
        /// mission asks for the boss's death; then the boss's sheet, prefab, turn and panel.
        /// </summary>
        private void BuildBoss()
        {
            // The boss picks its weapons at random: the mission's draws follow one seed, so its input file plays the
            // same each time.
            Random.InitState(BossSeed);
            BuildBossData();
            // The room reads its spawn points active or not: the Grunts' leave it.
            var unused = Scene.Object("Unused spawns", _prefabs).transform;
            foreach (var enemySpawn in _mission.RoomPrefab.GetComponentsInChildren<EnemySpawnPoint>(true))
            {
                enemySpawn.transform.SetParent(unused, false);
            }

            var spawn = Spawn<BossSpawn>(_mission.RoomPrefab, "BossSpawn", BossCell);
            spawn.boss = _boss;
            spawn.direction = EDirection.Down;
            var tilemap = _mission.RoomPrefab.GetComponentInChildren<Tilemap>(true);
            tilemap.SetTile(new Vector3Int(CannonCell.x, CannonCell.y, 0), BuildCannon());

            BuildBossPrefab();
            BuildBossObjective();
            BuildBossRules();
            BuildBossPanel();

            // The pointer over the boss's body hovers the boss.
            var hover = _nodeSelector.gameObject.Add<BossHover>()
                .Set("_camera", _mission.Camera)
                .Set("_parties", new List<CharacterParty> { PlayerParty, EnemyParty });
            var modules = _nodeSelector.Get<List<NodeSelectorModule>>("_modules") ?? new List<NodeSelectorModule>();
            modules.Add(hover);
            _nodeSelector.Set("_modules", modules);

            // The attack manager's sounds: a hit that kills the boss sounds as a hit, its own death sound follows.
            var attackManager = One<Rentetor.ValleLia.TacticMap.Attack.AttackManager>();
            var audioConfig = attackManager.Get("_audioConfig").Set("bossIgnoreDeathSfx", new List<BossSheet> { _boss });
            attackManager.Set("_audioConfig", audioConfig);
        }

        /// <summary>A rifle-system weapon of the damage and range, with its magazine and ammunition.</summary>
        private WeaponSheet Weapon(string name, int damage, int minRange, int maxRange)
        {
            var weapon = Scene.Asset<WeaponSheet>(name).Set("_system", Slot<WeaponSystem>("rifles"));
            SetValues(weapon, (Slot<Characteristic>("damage"), damage), (Slot<Characteristic>("hitsPerAttack"), 1),
                (Slot<Characteristic>("minimumRange"), minRange), (Slot<Characteristic>("range"), maxRange),
                (Slot<Characteristic>("magazineSize"), 10), (Slot<Characteristic>("maxAmo"), 30),
                (Slot<Characteristic>("startingAmmo"), 10), (Slot<Characteristic>("ammoPerAttack"), 1));
            return weapon;
        }

        /// <summary>
        /// Aeshi Nero's sheet: its health, its 2x2 body and its head, the module that carries its bite, its missiles and
        /// its death ray; and the cannon's weapon.
        /// </summary>
        private void BuildBossData()
        {
            AoEPatron Patron(string name, params Vector3Int[] cells) => Scene.Asset<AoEPatron>(name).Set("_cells", new List<Vector3Int>(cells));
            var line = new Vector3Int[8];
            for (int i = 0; i < line.Length; i++)
            {
                line[i] = new Vector3Int(0, i, 0);
            }

            // The bite hits the cell it aims at, the missiles that cell and the four around it, the death ray a line
            // of 8 cells from the cell past the boss's body; the cannon's shot runs up to the boss (its ability).
            _bite = Weapon("Bite", 5, 1, 2).Set("_aoe", Patron("Bite area", Vector3Int.zero));
            _missiles = Weapon("Missiles", 2, 1, 8).Set("_aoe", Patron("Missiles area", Vector3Int.zero, new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0), new Vector3Int(-1, 0, 0), new Vector3Int(1, 0, 0)));
            _deathRay = Weapon("Death Ray", 6, 1, 1).Set("_aoe", Patron("Death ray area", line));
            _cannon = Weapon("Aeshi Nero Cannon", 10, 1, 8).Set("_aoe", Patron("Cannon area", Vector3Int.zero))
                .Set("_abilities", new List<Rentetor.ValleLia.Abilities.Ability> { Slot<Rentetor.ValleLia.Abilities.Ability>("aeshiNeroCannon") });
            _bossHead = Scene.Asset<BossModuleSheet>("Aeshi Nero Head")
                .Set("_animationPrefix", "head")
                .Set("_weapons", new List<WeaponSheet> { _bite, _missiles, _deathRay });
            _boss = Scene.Asset<BossSheet>("Aeshi Nero")
                .Set("_animationPrefix", "AeshiNero")
                .Set("_modules", new List<BossModuleSheet> { _bossHead })
                .Set("_patron", Patron("Aeshi Nero body", new Vector3Int(0, 0, 0), new Vector3Int(1, 0, 0), new Vector3Int(0, 1, 0), new Vector3Int(1, 1, 0)));
            SetValues(_boss, (Slot<Characteristic>("health"), BossHealth));
            RegisterAnimations("AeshiNero", "idle", "move", "hit", "death", "attack", "fire", "Death");
        }

        /// <summary>
        /// The cannon's tile: an obstacle a unit next to it interacts with, which makes it fire its weapon once in its
        /// direction, up to the boss's body.
        /// </summary>
        private MsTile BuildCannon()
        {
            object Parameter(string slot, System.Action<object> setValue)
            {
                var value = System.Activator.CreateInstance(Scene.FindType("Rentetor.ValleLia.LevelBuilding.MsTile+ParameterValue"), true)
                    .Set("parameter", Slot<ModuleParameter>(slot));
                setValue(value);
                return value;
            }

            var cannon = Scene.Asset<MsTile>("Aeshi Nero Cannon")
                .Set("_props", new List<PropModuleConfig> { Slot<PropModuleConfig>("interactible"), Slot<PropModuleConfig>("aeshiNeroCannon"), Slot<PropModuleConfig>("obstacle") });
            cannon.sprite = NewSprite("cannon");
            var parameters = (System.Collections.IList)cannon.Get("_parameters");
            parameters.Add(Parameter("destructibleHealthPoints", v => v.Set("intValue", 10)));
            parameters.Add(Parameter("destructibleWeapon", v => v.Set("weapon", _cannon)));
            parameters.Add(Parameter("aeshiNeroCannonDirection", v => v.Set("direction", EDirection.Right)));
            return cannon;
        }

        /// <summary>
        /// The boss's prefab, loaded by the boss factory for its sheet: the instance, its view, the module prefab, its
        /// attack module and the dummy unit that fires its weapons.
        /// </summary>
        private void BuildBossPrefab()
        {
            var weaponPrefab = System.Linq.Enumerable.First(_prefabs.GetComponentsInChildren<WeaponInstance>(true), w => w.transform.parent == _prefabs);
            Addressables.Register("Boss weapon", weaponPrefab.gameObject);

            var module = Scene.Object("BossModule", _prefabs).Add<BossModuleInstance>()
                .Set("_weaponPrefabRef", new AssetReferenceGameObject("Boss weapon"));

            var boss = Scene.Object("Aeshi Nero", _prefabs);
            var renderers = Scene.Object("Renderers", boss.transform);
            var spriteRenderer = renderers.Add<SpriteRenderer>();
            var view = boss.Add<BossInstanceView>()
                .Set("_renderersRoot", renderers.transform)
                .Set("_sortingGroup", boss.Add<UnityEngine.Rendering.SortingGroup>())
                .Set("_spriteRenderer", spriteRenderer)
                .Set("_animPlayer", renderers.Add<CharacterAnimPlayer>().Set("_renderer", spriteRenderer))
                .Set("_characterDepth", boss.Add<Rentetor.Rendering.CharacterDepth>().Set("_renderers", new List<SpriteRenderer> { spriteRenderer }));

            var dummyInstance = AddDummy(Scene.Object("Dummy", boss.transform), weaponPrefab);

            boss.Add<BossInstance>()
                .Set("_view", view)
                .Set("_modulePrefab", module)
                .Set("_attackModule", boss.Add("CharacterAttack").Set("_view", view).Set("_weaponPrefab", weaponPrefab))
                .Set("_dummyCharacter", dummyInstance);

            Addressables.Register("Aeshi Nero prefab", boss);
            // The props that fire a weapon (the cannon) do it through a dummy unit of their own.
            One("PropModuleConfigTable")
                .Set("_dummyCharacter", AddDummy(Scene.Object("DummyCharacter", _prefabs), weaponPrefab))
                .Set("_dummyWeaponRef", new AssetReferenceGameObject("Boss weapon"));
            One<BossInstanceFactory>().Get<System.Collections.IDictionary>("_entries")[_boss] = new AssetReferenceGameObject("Aeshi Nero prefab");
        }

        /// <summary>
        /// The rules the boss adds: its table (its turn), its body blocking paths, the death ray split by the splitters
        /// (a computer of the attacks), and the props' attacks (the cannon's).
        /// </summary>
        private void BuildBossRules()
        {
            var table = Scene.Asset<Rentetor.ValleLia.TacticMap.Flow.Bosses.AeshiNeroBossTable>("Aeshi Nero table")
                .Set("_bossModule", _bossHead)
                .Set("_bite", _bite)
                .Set("_missiles", _missiles)
                .Set("_deathRayWeapon", _deathRay);
            _assets[DefaultAssets.Key(typeof(AbstractBossTable), "")] = table;

            foreach (var slot in new[] { "pathFactory", "bonusPathFactory", "aiPathFactory" })
            {
                var factory = Slot<PathFactory>(slot);
                var graphComputers = new List<ScriptableObject>(factory.Get<IEnumerable<ScriptableObject>>("_graphComputers")) { One("BlockNodesOccupiedByBossGraphComputer") };
                factory.Set("_graphComputers", graphComputers);
            }

            var attackComputers = new List<ScriptableObject>(Slot<AttackFactory>("attackFactory").Get<IEnumerable<ScriptableObject>>("_computers"));
            var splitter = One("DeathRayAoeSplitterComputer").Set("_deathRayWeapon", _deathRay).Set("_aoeComputer", One("AoeComputer"));
            attackComputers.Insert(attackComputers.IndexOf(One("AoeComputer")) + 1, splitter);
            foreach (var slot in new[] { "attackFactory", "aiAttackFactory", "factory" })
            {
                Slot<AttackFactory>(slot).Set("_computers", attackComputers);
            }

            Slot<AttackFactory>("destructibleAttackFactory").Set("_computers", attackComputers);
            Slot<AttackPostProcess>("destructibleAttackPostprocess").Set("_postProcessors", Slot<AttackPostProcess>("afterAttack").Get("_postProcessors"));
        }

        /// <summary>
        /// The boss's panel in the interface: its health as a text, redrawn as the boss is hit, and the damage the aimed
        /// attack would deal, as a bar and as numbers, drawn again whenever the damage preview changes.
        /// </summary>
        private void BuildBossPanel()
        {
            GameObject Part(string name, Transform parent)
            {
                var part = new GameObject(name, typeof(RectTransform));
                part.transform.SetParent(parent, false);
                return part;
            }

            TMPro.TextMeshProUGUI Text(string name, Transform parent) => Part(name, parent).Add<TMPro.TextMeshProUGUI>();
            Rentetor.Tools.ValueTarget.IntTarget Number(string name, Transform parent)
            {
                var text = Text(name, parent);
                return text.gameObject.Add<Rentetor.Tools.ValueTarget.IntTarget>().Set("_text", text);
            }

            var panel = Part("BossPanel", _mission.Ui);
            panel.Add<Canvas>();
            panel.Add<Rentetor.ValleLia.TacticMap.UI.BossInstanceUI>().Set("_reference", Slot<BossInstanceReference>("boss"));
            Text("Title", panel.transform).text = "Boss";
            panel.Add("BossHealthTextView").Set("_text", Text("HealthText", panel.transform));

            // The damage preview's number and bar show while an aimed attack would hurt the boss.
            var health = Part("Health", panel.transform);
            var damage = Part("Damage", health.transform);
            var damageNumber = Number("DamagePreview", damage.transform);
            var damageBar = (RectTransform)Part("DamageBar", damage.transform).transform;
            var hasDamage = damage.Add<Rentetor.Tools.ValueTarget.BoolTarget>()
                .Set("_activeWhenTrue", new List<GameObject> { damageNumber.gameObject, damageBar.gameObject });
            var preview = health.Add<DamagePreviewView>()
                .Set("_health", Number("HP", health.transform))
                .Set("_maxHealth", Number("MaxHP", health.transform))
                .Set("_ratioHealthBar", (RectTransform)Part("HealthBar", health.transform).transform)
                .Set("_hasDamage", hasDamage)
                .Set("_damage", damageNumber)
                .Set("_ratioDamageBar", damageBar);
            health.Add("BossInstanceHealthbarDamageView").Set("_view", preview);
        }

        /// <summary>
        /// The mission's objective: the boss's death (its computer is among every objective computer, BuildObjectives).
        /// </summary>
        private void BuildBossObjective()
        {
            var killBoss = Slot<MissionObjectiveType>("killBoss");
            var objective = Scene.Asset<MissionObjective>("Kill the boss").Set("_objectiveType", killBoss);
            ((MissionSheet)Slot<MissionSheetReference>("mission").Object).Set("_objectives", new List<MissionObjective> { objective });
        }
    }
}
