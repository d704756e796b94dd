/*
 * Builds the character instances of a tactic map: player units, escorts and assists, enemies and
 * towers, either newly spawned or rebuilt from saved instance data. Every path goes through Spawn,
 * which instantiates a prefab loaded synchronously through Addressables, assigns a material,
 * unique id and outline, and hides the unit. Callers then set up abilities and modifiers, run the
 * instance's init coroutine, and register the unit with its party, the graph and the shared agents
 * list. Prepare clears the previous round before spawning, and ReleaseAddressables releases every
 * prefab handle taken since the last release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Difficulty;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Rendering;
using Rentetor.Tools;
using Rentetor.Tools.References;
using Rentetor.Tools.Tables;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using CreateAssetMenuAttribute = UnityEngine.CreateAssetMenuAttribute;
using Adrenaline = Rentetor.ValleLia.TacticMap.Adrenaline;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "CharacterInstanceFactory", menuName = "ValleLia/TacticMap/CharacterInstanceFactory")]
    public class CharacterInstanceFactory : RentetorScriptableObject
    {
        /// <summary>
        /// Supplies the player-turn flag behind NewTurn and the objectives that SetTarget checks.
        /// </summary>
        [SerializeField] Flow.TacticMapFlowManager _flow;
        [SerializeField] MissionSheetReference _mission;
        [SerializeField] Characteristic _health;
        [SerializeField] Adrenaline.ApplyAdrenaline _applyAdrenaline;
        [SerializeField] WeaponSlotsConstraints _weaponSlotsConstraints;
        /// <summary>
        /// Shared list of every spawned agent; each spawn path appends to it and Prepare empties
        /// it.
        /// </summary>
        [SerializeField] CharacterInstanceList _agentsList;
        [SerializeField] CharacterMissionConfig _escortConfig;
        /// <summary>
        /// SetTarget keeps a unit's target flag only when the flow's objectives contain one of
        /// these types.
        /// </summary>
        [SerializeField] List<MissionObjectiveType> _killTargets;
        [SerializeField] List<MissionObjectiveType> _killLastTarget;
        /// <summary>
        /// Chooses which enemy instances ChooseRandomTargets marks as targets.
        /// </summary>
        [SerializeField] Flow.KillXTargetsWithYObjectiveComputer _killTargetsWithUnit;
        [SerializeField] Status _targetStatus;
        [SerializeField] UnitsTrackedData _unitsData;
        [SerializeField] AssetReferenceGameObject _characterInstancePrefab;
        [SerializeField] AssetReferenceGameObject _rebelTowerInstancePrefab;
        /// <summary>
        /// Per-sheet prefab overrides read by GetPrefab; sheets without an entry use
        /// _characterInstancePrefab.
        /// </summary>
        [SerializeField]
        SerializedCharacterPrefabDictionary _characterPrefabTable;
        
        [Serializable]
        class CharacterPrefabConfig : Pair<CharacterSheet, AssetReferenceGameObject>
        {
        }

        [Serializable]
        class SerializedCharacterPrefabDictionary
            : SerializedDictionary<CharacterSheet, AssetReferenceGameObject, CharacterPrefabConfig>
        {
        }

        /// <summary>
        /// Bundles the arguments of the core SpawnEnemy overload; level selects the concrete
        /// CharacterSheet from enemySheet.
        /// </summary>
        internal struct SEnemySpawnParams
        {
            public bool isTower;
            public bool isAssist;
            public bool isTarget;
            public bool isLastTarget;
            public EnemySheet enemySheet;
            public int level;
            public EDirection direction;
            /// <summary>
            /// When true, the unit runs its NewTurn coroutine right after init; builders fill it
            /// from the player-turn flag.
            /// </summary>
            public bool newTurn;
            public TacticMapRoom room;

            public CharacterSheet GetCharacterSheet()
            {
                return enemySheet.GetSheet(level);
            }
        }
        
        [SerializeField] CharacterParty _playerParty;
        [SerializeField] CharacterParty _enemyParty;
        [SerializeField] Flow.AbstractAiTable _aiTable;
        [SerializeField] EnemySheetsTable _enemySheetsTable;
        [SerializeField] StatusesTable _statusesTable;
        /// <summary>
        /// Statuses that RestoreStatuses drops even when they appear in saved data.
        /// </summary>
        [SerializeField] StatusList _unrestorableStatuses;
        [SerializeField] CharacteristicModifiersTable _modifiersTable;
        [SerializeField] AbilityModifiersTable _abilityModifiers;
        [SerializeField] AbilitySpecialActionsTable _abilitySpecialActions;
        [SerializeField] EquipWeapon _equipWeapon;
        [SerializeField] CharacterMaterialDictionary _materialDictionary;
        [SerializeField] CharacterColorTable _outlineColorTable;
        [SerializeField] Values.ColorValueRef _playersOutline;
        [SerializeField] Values.ColorValueRef _enemiesOutline;
        /// <summary>
        /// Searched by unique id in GetSheet when an assist is restored.
        /// </summary>
        [SerializeField] List<CharacterSheet> _assistSheets;
        [SerializeField] AbilitiesTable _abilitiesTable;
        [SerializeField] WeaponsTable _weaponsTable;
        [SerializeField] Status _reinforcement;
        [SerializeField] EnemyFallbackTable _enemyFallbackTable;
        [SerializeField] EnemyDifficultyTable _enemyDifficultyTable;
        /// <summary>
        /// For these missions, SpawnEnemy uses the requested sheet as is and skips the fallback
        /// table.
        /// </summary>
        [SerializeField] List<MissionSheet> _ignoreEnemyFallbackMissions;
        
        private bool NewTurn => _flow.IsPlayerTurn;
        internal CharacterSheet EscortSheet => _escortConfig?.character;
        /// <summary>
        /// While set, Prepare keeps the player instances and SpawnPlayerParty registers the
        /// existing units again instead of spawning new ones.
        /// </summary>
        internal bool LockPlayerParty { get; set; }
        internal CharacterParty EnemyParty => _enemyParty;
        /// <summary>
        /// One handle per LoadCharacterInstance call, including repeated loads of the same
        /// reference, so each load is released exactly once. NonSerialized keeps the handles out of
        /// the asset.
        /// </summary>
        [NonSerialized]
        readonly List<AsyncOperationHandle<GameObject>> _characterInstanceLoadOperations = new();
        
        /// <summary>
        /// Enemy party and agents list are always reset; player instances are cleared only when the
        /// party is not locked.
        /// </summary>
        internal void Prepare()
        {
            if (!LockPlayerParty) _playerParty.ClearInstances();
            _enemyParty.ClearParty();
            _agentsList.Clear();
        }

        /// <summary>
        /// Adds the vehicle of each player instance to the graph and the given list. Instances
        /// without a vehicle are skipped.
        /// </summary>
        internal void JupiterKingPhaseTransitionRestoreVehicles(TacticMapGraph graph, VehicleInstanceList vehicles)
        {
            foreach (var instance in _playerParty.Instances)
            {
                if (!instance.Vehicle.IsNotNull())
                    continue;
                
                graph.AddVehicle(instance.Vehicle);
                vehicles.Add(instance.Vehicle);
            }
        } 
        
        /// <summary>
        /// A null sheet, or one missing from the override table, falls back to the default
        /// character prefab.
        /// </summary>
        internal CharacterInstance GetPrefab(CharacterSheet sheet)
        {
            var reference = _characterInstancePrefab;

            if (sheet != null && _characterPrefabTable.TryGetValue(sheet, out var found))
                reference = found;
            
            return LoadCharacterInstance(reference);
        }

        /// <summary>
        /// WaitForCompletion blocks until the asset is loaded, so this returns synchronously. The
        /// handle is stored before the wait so ReleaseAddressables can release it later. The result
        /// is null when the prefab has no CharacterInstance component.
        /// </summary>
        internal CharacterInstance LoadCharacterInstance(AssetReferenceGameObject assetReference)
        {
            var operation = Addressables.LoadAssetAsync<GameObject>(assetReference);
            _characterInstanceLoadOperations.Add(operation);
            var prefab = operation.WaitForCompletion();
            return prefab.GetComponent<CharacterInstance>();
        }
        /// <summary>
        /// Releases every stored handle and empties the list, so a second call releases nothing
        /// twice.
        /// </summary>
        public void ReleaseAddressables()
        {
            foreach (var operation in _characterInstanceLoadOperations)
                Addressables.Release(operation);
            _characterInstanceLoadOperations.Clear();
        }
        
        #region Player Party
        /// <summary>
        /// A locked party only re-adds its existing instances to the graph and agents list.
        /// Otherwise each config is spawned one at a time, and spawning stops with an error once
        /// the party holds maxPlayers instances. For example, with maxPlayers 4 and five entries,
        /// the fifth logs the error and ends the loop. The agents list is filled once, after the
        /// loop.
        /// </summary>
        public IEnumerator SpawnPlayerParty(int maxPlayers, EDirection direction, bool restore, TacticMapGraph graph)
        {
            if (LockPlayerParty)
            {
                foreach (var instance in _playerParty.AllInstances)
                    graph.AddAgent(instance);
                
                _agentsList.AddRange(_playerParty.AllInstances);
            }
            else
            {
                foreach (var entry in _playerParty.GetValue)
                {
                    if (_playerParty.AllInstances.Count >= maxPlayers)
                    {
                        Debug.LogError("Not enough spawn points for all player units!", this);
                        break;
                    }

                    // The pooled wrapper is disposed at the end of each iteration, after the spawn
                    // coroutine has finished. The unit survives because SpawnPlayerUnit has
                    // already added it to the party.
                    using var wUnit = PoolableWrapper<CharacterInstance>.Pool();
                    yield return SpawnPlayerUnit(entry, direction, restore, graph, wUnit);
                }

                _agentsList.AddRange(_playerParty.AllInstances);
            }
        }

        /// <summary>
        /// Spawns a single unit outside a party spawn, never restored. Unlike the private overload,
        /// it also appends the unit to the agents list once init completes.
        /// </summary>
        internal IEnumerator SpawnPlayerUnit(CharacterMissionConfig entry, EDirection direction, TacticMapGraph graph, PoolableWrapper<CharacterInstance> unitWrapper)
        {
            yield return SpawnPlayerUnit(entry, direction, false, graph, unitWrapper);
            _agentsList.Add(unitWrapper.value);
        }
        #endregion
        #region Assists
        /// <summary>
        /// When no sheet is given, both sheet and config come from _escortConfig, and any config
        /// passed in is replaced. The unit joins the party's assists and the agents list before its
        /// init runs. Init runs only when the caller yields the returned AsyncSpawnCharacter.
        /// </summary>
        internal AsyncSpawnCharacter SpawnEscort(EDirection direction, CharacterSheet sheet = null, CharacterMissionConfig config = null)
        {
            if (sheet.IsNull())
            {
                sheet = _escortConfig.character;
                config = _escortConfig;
            }
            var instance = Spawn(_playerParty, sheet, false, false);
            SetUpAbilities(config, instance);
            var instanceSpawnAsync = new AsyncSpawnCharacter(instance, config, sheet, _health, direction);
            _playerParty.AddAssist(instance);
            _agentsList.Add(instance);
            return instanceSpawnAsync;
        }

        /// <summary>
        /// Same as SpawnEscort, but sheet and config both come from the config passed in.
        /// </summary>
        internal AsyncSpawnCharacter SpawnAssist(EDirection direction, CharacterMissionConfig escortConfig)
        {
            var instance = Spawn(_playerParty, escortConfig.character, false, false);
            SetUpAbilities(escortConfig, instance);
            var instanceSpawnAsync =
                new AsyncSpawnCharacter(instance, escortConfig, escortConfig.character, _health, direction);
            _playerParty.AddAssist(instance);
            _agentsList.Add(instance);
            return instanceSpawnAsync;
        }

        

        /// <summary>
        /// Rebuilds a saved assist. It finds the sheet among _assistSheets, builds a config from
        /// the saved abilities and weapons, waits for the escort spawn, and then reapplies the
        /// saved data. EquipWeapon(0) runs after the restore, so it is the last weapon change.
        /// </summary>
        public IEnumerator RestoreAssist(TacticMapGraph graph, CharacterInstanceData data, PoolableWrapper<CharacterInstance> agent)
        {
            var escortSheet = GetSheet(data.sheet);
            var escortConfig = GetConfig(data, escortSheet);
            var spawn = SpawnEscort(EDirection.RIGHT, escortSheet, escortConfig);
            yield return spawn;
            yield return RestoreInstanceData(spawn.instance, data, graph, false, false, false);
            agent.value = spawn.instance;
            agent.value.EquipWeapon(0);
        }
        #endregion
        #region Enemy Party
        /// <summary>
        /// For each saved entry, the sheet is resolved by id and level. A Tower prop module on the
        /// saved node makes the unit a tower. The unit is spawned with restore true, so no turn of
        /// spawn is recorded. After the loop, all enemy instances join the agents list and SetParty
        /// runs.
        /// </summary>
        public IEnumerator RestoreEnemyParty(TacticMapGraph graph)
        {
            foreach (var entry in _enemyParty.GetValue)
            {
                var enemySheet = _enemySheetsTable.GetSheet(entry.enemyData.enemySheetId);
                
                var enemySheetLevel = entry.enemyData.enemyLevel;
                var node = graph.GetNode(entry.instanceData);
                var isTower = graph.TryFindPropModule(node, out Tower tower);
                var sheet = enemySheet.GetSheet(enemySheetLevel);
                var instance = Spawn(_enemyParty, sheet, isTower, true, enemySheet);
                SetUpAbilities(enemySheet, enemySheetLevel, instance);
                
                yield return instance.InitEnemy(enemySheet, enemySheetLevel, _health, EDirection.RIGHT, _aiTable);
                yield return RestoreInstanceData(instance, entry.instanceData, graph, isTower, entry.enemyData.isTarget, entry.enemyData.isLastTarget);
                if (entry.enemyData.desynchronized)
                    instance.Desynchronize();
                _enemyParty.AddInstance(instance);
                // Towers skip graph.AddAgent inside RestoreInstanceData; InitTower links them to
                // the graph here instead.
                if (isTower)
                {
                    graph.InitTower(instance, tower);
                    tower.InstantReveal();
                }
            }
            _agentsList.AddRange(_enemyParty.AllInstances);
            _enemyParty.SetParty();
        }

        /// <summary>
        /// The biome is the mission's biome, or EBiome.Always when no mission is set. Unless the
        /// mission is in the ignore list, the enemy is swapped for a fallback from
        /// _enemyFallbackTable. When no fallback exists, the method logs and yields break before
        /// spawning, so unitWrapper.value stays unassigned.
        /// </summary>
        internal IEnumerator SpawnEnemy(TacticMapGraph graph, PoolableWrapper<CharacterInstance> unitWrapper, EnemySheet enemySheet, int level,
            EDirection direction, bool isAssist, bool isTarget, bool isLastTarget, TacticMapRoom room)
        {
            var mission = _mission.IsNotNull() ? _mission.Biome : EBiome.Always;
            EnemySheet fallbackSheet;
            if (_ignoreEnemyFallbackMissions.Contains(_mission.SafeGetObject()))
                fallbackSheet = enemySheet;
            else if (!_enemyFallbackTable.TryGetEnemy(enemySheet, mission, out fallbackSheet))
            {
                Debug.LogError($"Couldn't find an unlocked fallback for {enemySheet.UniqueId}!", this);
                yield break;
            }

            var parameters = new SEnemySpawnParams()
            {
                isTower = false,
                isAssist = isAssist,
                isTarget = isTarget,
                isLastTarget = isLastTarget,
                enemySheet = fallbackSheet,
                level = level,
                direction = direction,
                newTurn = NewTurn,
                room = room
            };
            yield return SpawnEnemy(graph, unitWrapper, parameters);
        }

        /// <summary>
        /// Towers skip the fallback lookup. isTower makes Spawn use the tower prefab, and a tower
        /// is never an assist.
        /// </summary>
        internal IEnumerator SpawnTower(TacticMapGraph graph, PoolableWrapper<CharacterInstance> agent, EnemySheet enemySheet, int level,
            EDirection direction, bool isTarget, bool isLastTarget, TacticMapRoom room)
        {
            var parameters = new SEnemySpawnParams()
            {
                isTower = true,
                isAssist = false,
                isTarget = isTarget,
                isLastTarget = isLastTarget,
                enemySheet = enemySheet,
                level = level,
                direction = direction,
                newTurn = NewTurn,
                room = room
            };
            yield return SpawnEnemy(graph, agent, parameters);
        }

        /// <summary>
        /// The flags first survive only if a matching objective type exists. A second last target
        /// is refused outright: when the graph already has one, both flags are cleared. For
        /// example, isTarget and isLastTarget true with an existing LastTarget end with the
        /// highlight off and an early return. Surviving units get room registration, the
        /// last-target slot, the target status and the highlight.
        /// </summary>
        internal void SetTarget(TacticMapGraph graph, CharacterInstance unit, TacticMapRoom room, bool isTarget, bool isLastTarget)
        {
            isTarget       &= _flow.Objectives != null && _flow.Objectives.HasAnyObjectiveOfType(_killTargets);
            isLastTarget   &= _flow.Objectives != null && _flow.Objectives.HasAnyObjectiveOfType(_killLastTarget);


            if (isLastTarget && graph.LastTarget.IsNotNull())
            {
                isLastTarget = false;
                isTarget = false;
            }
            
            if (_flow.Objectives == null || !isTarget && !isLastTarget)
            {
                unit.View.Depth.SetTarget(false);
                return;
            }
            
            if (isTarget && room.IsNotNull())
                room.AddTarget(unit);

            if (isLastTarget)
                graph.LastTarget = unit;
            unit.AddStatus(_targetStatus);
            unit.View.Depth.SetTarget(true);
        }

        /// <summary>
        /// Returns a pooled scope over the enemy party; the caller owns it and must dispose it.
        /// </summary>
        internal EnemyGroupSpawnScope GetEnemySpawnScope()
        {
            return EnemyGroupSpawnScope.Pool(_enemyParty);
        }

        /// <summary>
        /// agent.value is set before init, so the caller holds the unit even while the init
        /// coroutine runs. Assists and regular instances are kept in separate lists of the enemy
        /// party. SetTarget runs last, after any NewTurn.
        /// </summary>
        internal IEnumerator SpawnEnemy(TacticMapGraph graph,
            PoolableWrapper<CharacterInstance> agent, SEnemySpawnParams parameters)
        {
            var sheet = parameters.GetCharacterSheet();
            var unit = Spawn(_enemyParty, sheet, parameters.isTower, false, parameters.enemySheet);
            SetUpAbilities(parameters.enemySheet, parameters.level, unit);
            agent.value = unit;
            yield return unit.InitEnemy(parameters.enemySheet, parameters.level, _health, parameters.direction, _aiTable);
            if (parameters.isAssist)
                _enemyParty.AddAssist(unit);
            else
                _enemyParty.AddInstance(unit);
            
            if (parameters.newTurn)
                yield return unit.NewTurn();

            SetTarget(graph,unit, parameters.room, parameters.isTarget, parameters.isLastTarget);
            _agentsList.Add(unit);
        }
        
        /// <summary>
        /// Copies the enemy instances into a pooled candidate list and lets _killTargetsWithUnit
        /// fill the targets. Each pick is marked as a plain target in the room and still has to
        /// pass SetTarget's objective check.
        /// </summary>
        internal void ChooseRandomTargets(TacticMapGraph graph, TacticMapRoom room)
        {
            using var _ = _enemyParty.Instances.Pool(out var candidates);
            using var __ = PoolableList<CharacterInstance>.Pool(out var targets);
            _killTargetsWithUnit.PickAndFillRandomTargets(candidates, targets);
            foreach (var target in targets)
                SetTarget(graph, target, room, true, false);
        }

        /// <summary>
        /// The unit's own Restore must finish first; every later step reapplies state on top of it.
        /// A saved weapon index below zero means no weapon is equipped from saved data.
        /// </summary>
        IEnumerator RestoreInstanceData(CharacterInstance unit, CharacterInstanceData instanceData, TacticMapGraph graph, bool isTower, bool isTarget, bool isLastTarget)
        {
            yield return unit.Restore(instanceData, graph);

            if (!isTower)
                graph.AddAgent(unit);
            
            if (instanceData.disabledAbilities)
                unit.ToggleAbilitiesModifiers(_abilityModifiers, _equipWeapon, false);
            
            RestoreStatuses(unit, instanceData);
            RestoreModifiers(unit, instanceData);
            RestoreRoom(unit, instanceData, graph, isTarget, isLastTarget);
            RestoreAbilities(unit, instanceData);
            
            if (instanceData.equippedWeaponIndex >= 0)
                _equipWeapon.Equip(unit, instanceData.equippedWeaponIndex);
        }

        /// <summary>
        /// Statuses and durations are parallel arrays read at the same index. Unknown ids and
        /// unrestorable statuses are skipped. A negative duration adds the status with no turn
        /// count, a positive one adds it for that many turns, and zero adds nothing; for durations
        /// {-1, 0, 3}, the first two give one untimed status and no status. Status transactions
        /// stay locked until the method returns.
        /// </summary>
        void RestoreStatuses(CharacterInstance unit, CharacterInstanceData instanceData)
        {
            using SLockTransactions _ = _unitsData.LockStatusTransactionsScope();
            for (int i = 0, count = instanceData.statuses.statuses.Length; i < count; i++)
            {
                var statusId = instanceData.statuses.statuses[i];
                var turns = instanceData.statuses.durations[i];
                if (!_statusesTable.TryGetMatchUniqueId(statusId, out var status) || _unrestorableStatuses.Contains(status))
                    continue;
                
                if (turns < 0) 
                    unit.AddStatus(status);
                else if (turns > 0) 
                    unit.AddStatus(status, turns);
            }
        }

        /// <summary>
        /// Each saved limited entry becomes one Modifiers group built from its modifier ids. The
        /// group is added with the entry's charge type and charge count.
        /// </summary>
        void RestoreModifiers(CharacterInstance unit, CharacterInstanceData instanceData)
        {
            for (int i = 0, count = instanceData.modifiers.limitedModifiers.Length; i < count; i++)
            {
                var modifier = instanceData.modifiers.limitedModifiers[i];
                var modifiers = new Modifiers();
                for (int j = 0, jCount = modifier.modifiers.Length; j < jCount; j++)
                {
                    var mod = _modifiersTable.GetModifier(modifier.modifiers[j]);
                    modifiers.Add(mod);
                }
                unit.AddModifiers(modifiers, modifier.chargeType, modifier.chargeCount);
            }
        }

        /// <summary>
        /// An empty pool id puts the unit in the first revealed room, or in none if no room is
        /// revealed. Otherwise the first revealed room with a matching pool id gets the target
        /// marking and then the character. If no room matches, the unit joins no room and SetTarget
        /// is never called.
        /// </summary>
        void RestoreRoom(CharacterInstance unit, CharacterInstanceData instanceData, TacticMapGraph graph,
            bool isTarget, bool isLastTarget)
        {
            unit.SetRoomIndex(instanceData.roomIndex);
            if (instanceData.roomPoolId.IsNullOrEmpty())
                graph.TilemapGraph.RevealedRooms.SafeGet(0)?.AddCharacter(unit);
            else
            {
                foreach (var room in graph.TilemapGraph.RevealedRooms)
                {
                    if (room.PoolId != instanceData.roomPoolId)
                        continue;
                    
                    SetTarget(graph, unit, room, isTarget, isLastTarget);
                    
                    room.AddCharacter(unit);
                    break;
                }
            }
        }

        /// <summary>
        /// Adds only saved abilities the unit hasn't already learned, so abilities from the sheet
        /// or config are not added twice.
        /// </summary>
        void RestoreAbilities(CharacterInstance unit, CharacterInstanceData instanceData)
        {
            using var _ = unit.PoolAbilities(out var learned);
            using var __ = _abilitiesTable.PoolAbilities(instanceData.abilities, out var found);
            foreach (var ability in found)
            {
                if (!learned.Contains(ability))
                    unit.AddAbility(ability, true);
            }
        }

        /// <summary>
        /// Weapon slots are assigned before the spawn, so Init sees final slots. Weapons are
        /// validated, bonused and reloaded before saved data is reapplied. The unit joins the party
        /// and the graph last.
        /// </summary>
        private IEnumerator SpawnPlayerUnit(CharacterMissionConfig entry, EDirection direction,
            bool restore, TacticMapGraph graph, PoolableWrapper<CharacterInstance> unitWrapper)
        {
            EnsureWeaponConstraints(entry);
            var instance = Spawn(_playerParty, entry.character, false, restore);
            unitWrapper.value = instance;
            SetUpAbilities(entry, instance);
            yield return instance.Init(entry, entry.character, _health, direction);
            _applyAdrenaline.Init(instance);
            _equipWeapon.EnsureValidWeaponEquipped(instance);
            _equipWeapon.SetBonuses(instance, true);
            _equipWeapon.ReloadWeapons(instance);
            if (restore)
                yield return RestoreInstanceData(instance, entry.instanceData, graph, false, false, false);
            _playerParty.AddInstance(instance);
            graph.AddAgent(instance);
        }
        #endregion
        
        /// <summary>
        /// Towers always use the tower prefab; other units use the prefab for their sheet.
        /// </summary>
        CharacterInstance Spawn(CharacterParty party, CharacterSheet sheet, bool isTower, bool restore, EnemySheet enemy = null)
        {
            var instance = Instantiate(isTower ? LoadCharacterInstance(_rebelTowerInstancePrefab) : GetPrefab(sheet));
            
            // depth
            var material = _materialDictionary.GetMaterial(sheet, enemy);
            instance.View.Depth.Initialize(material);
            
            // outline
            var uniqueId = GetUniqueId(party, sheet);
            instance.SetUniqueId(uniqueId);
            instance.Hide();
            if (instance.TryGetComponent<CharacterDepth>(out var depth))
            {
                // Outline color comes from the per-sheet color table first, then falls back to the
                // player or enemy outline depending on the party.
                if (!_outlineColorTable.TryGetValue(sheet, out var color))
                    color = party == _playerParty ? _playersOutline : _enemiesOutline;
                
                depth.SetOutlineColor(color);
            }

            // Restored units keep their saved state, so no turn of spawn is recorded for them.
            if (!restore)
                SetTurnOfSpawn(instance);
            return instance;
        }

        #region Modes & Abilities
        /// <summary>
        /// SpecialActions is rebuilt from scratch, so spawning the same config twice doesn't
        /// duplicate actions. This overload adds only the modifiers tied to each ability, not the
        /// abilities themselves.
        /// </summary>
        void SetUpAbilities(CharacterMissionConfig entry, CharacterInstance instance)
        {
            entry.SpecialActions.Clear();
            foreach (var ability in entry.abilities)
            {
                if (_abilityModifiers.TryGetValue(ability, out var mods))
                    instance.AddModifiers(mods);

                if (_abilitySpecialActions.TryGetValue(ability, out var specialAction))
                    entry.SpecialActions.Add(specialAction);
            }
        }

        /// <summary>
        /// Adds the abilities toggled on, plus each ability's modifiers when the table has them.
        /// </summary>
        void SetUpAbilities(List<Ability> abilities, CharacterInstance instance)
        {
            instance.AddAbilities(abilities, toggle:true);
            foreach (var ability in abilities)
            {
                if (_abilityModifiers.TryGetValue(ability, out var mods))
                    instance.AddModifiers(mods);
            }
        }

        /// <summary>
        /// Modifiers and abilities come from the difficulty table for this sheet and level. Both
        /// pooled collections are disposed when the method returns.
        /// </summary>
        void SetUpAbilities(EnemySheet sheet, int level, CharacterInstance instance)
        {
            using var modifiers = _enemyDifficultyTable.PoolModifiers(sheet, level);
            using var __ = _enemyDifficultyTable.PoolAbilities(sheet, level, out var abilities);
            instance.AddModifiers(modifiers);
            SetUpAbilities(abilities, instance);
        }
        #endregion

        #region Helpers
        string GetUniqueId(CharacterParty party, CharacterSheet sheet)
        {
            return $"{party.AllInstances.Count} {sheet.UniqueId} {party.Team.name}";
        }

        /// <summary>
        /// _ holds slots already handed out in this call, and __ holds the valid slots for the
        /// current weapon. Weapons that already have a slot are skipped and don't reserve it. For
        /// example, three slotless weapons whose systems allow only A and B get A, then B, and the
        /// third logs an error.
        /// </summary>
        void EnsureWeaponConstraints(CharacterMissionConfig entry)
        {
            using var _ = PoolableList<string>.Pool();
            using var __ = PoolableList<string>.Pool();
            for (int i = 0, count = entry.weapons.Count; i < count; i++)
            {
                var weaponConfig = entry.weapons[i];
                if (!weaponConfig.slot.IsNullOrEmpty())
                    continue;
                
                if (weaponConfig?.sheet == null)
                    continue;

                __.List.Clear();
                _weaponSlotsConstraints.FillValidSlots(weaponConfig.sheet.System, __.List);
                var reserved = false;
                foreach (var slot in __.List)
                {
                    if (_.List.Contains(slot))
                        continue;
                
                    weaponConfig.slot = slot;
                    _.List.Add(slot);
                    reserved = true;
                    break;
                }

                if (!reserved)
                    Debug.LogError("No slot available for " + weaponConfig.sheet.DisplayName + " (" + entry.character.DisplayName + ")", this);
            }
        }

        /// <summary>
        /// Linear search by unique id; returns null when no assist sheet matches.
        /// </summary>
        CharacterSheet GetSheet(string uniqueId)
        {
            foreach (var sheet in _assistSheets)
            {
                if (sheet.UniqueId == uniqueId)
                    return sheet;
            }

            return null;
        }

        /// <summary>
        /// Builds a fresh config from saved data, with ability and weapon ids resolved immediately.
        /// instanceData is kept so a later restore can read it.
        /// </summary>
        CharacterMissionConfig GetConfig(CharacterInstanceData data, CharacterSheet sheet)
        {
            var config = new CharacterMissionConfig();
            config.character = sheet;
            config.abilities = new List<Ability>(data.abilities.Length);
            foreach (var ability in data.abilities)
            {
                var a = _abilitiesTable.GetAbilityImmediate(ability);
                config.abilities.Add(a);
            }
            config.instanceData = data;
            config.weapons = new List<WeaponMissionConfig>(data.weapons.Length);
            foreach (var weapon in data.weapons)
            {
                var weaponConfig = new WeaponMissionConfig();
                weaponConfig.ammo = weapon.ammo;
                weaponConfig.slot = weapon.slot;
                weaponConfig.sheet = _weaponsTable.GetWeaponImmediate(weapon.sheet);
                config.weapons.Add(weaponConfig);
            }

            return config;
        }

        /// <summary>
        /// Records the spawn turn in the tracked units data; enemies return without being recorded.
        /// </summary>
        void SetTurnOfSpawn(CharacterInstance unit)
        {
            if (unit.IsEnemy())
                return;
            
            _unitsData.SetTurnOfSpawn(unit);
        }
        #endregion
    }
}
