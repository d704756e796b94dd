/*
 * Plays a looping attack preview in a dedicated scene: a player unit armed with a chosen weapon
 * repeatedly attacks a target unit on a graph built from the assigned room. Static Set and TryKill
 * calls go to the earliest-enabled component and are reference counted, so the preview stops only
 * when each Set is matched by a TryKill, or at once through KillAndWait. SetUp stores the choice
 * and restarts the coroutine if it has stopped. InitAndRun sets up the units once, then RunAttack
 * loops until the kill flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Helpers.Coroutines;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    [SafeInitializeOnLoad()]
    public class WeaponTooltipPreview : MonoBehaviour
    {
        [SerializeField] private AttackFactory _attackFactory = default;
        [SerializeField] private AttackManager _attackManager = default;
        [SerializeField] private AbilitySpecialActionsTable _specialActionTable = default;
        [SerializeField] private Room _room = default;
        [SerializeField] private Grid _grid = default;
        [SerializeField] private Tilemap _tilemap = default;
        [SerializeField] private TacticMapView _view = default;
        [SerializeField] private CharacterInstance _playerUnit = default;
        [SerializeField] private CharacterInstance _targetUnit = default;
        [SerializeField] private CharacterMissionConfig _playerConfig = default;
        [SerializeField] private CharacterList _playerCharacters = default;
        [SerializeField] private CharacterMissionConfig _targetConfig = default;
        [SerializeField] private CharacterSheet _targetSheet = default;
        [SerializeField] private Characteristic _health = default;
        [SerializeField] private EquipWeapon _equipWeapon = default;
        [SerializeField] private WeaponsTable _weaponsTable = default;

        private TacticMapGraph _graph;
        private WaitForRentetorCoroutine _routine;
        private CharacterSheet _playerSheet;
        private WeaponSheet _weaponSheet;
        private SpecialActionProxy _specialAction;

        /// <summary>
        /// Set as Init begins, so unit setup runs once per component and later runs go straight to
        /// RunAttack.
        /// </summary>
        private bool _initialized = false;
        /// <summary>
        /// Checked between steps. Setting it lets the current attack visual finish and then ends
        /// the loop.
        /// </summary>
        private bool _killed = false;

        private TacticMapGraph Graph => _graph ?? (_graph = ComputeGraph());
        private TacticMapView View => _view;

        /// <summary>
        /// Counts outstanding Set calls and is shared by all components. TryKill stops the preview
        /// only when the count reaches zero.
        /// </summary>
        private static int _refCount = 0;
        private static WeaponTooltipPreview Instance => Instances.SafeGetWithDefault(0);
        private static List<WeaponTooltipPreview> _instances;
        private static List<WeaponTooltipPreview> Instances => _instances ?? (_instances = new List<WeaponTooltipPreview>());

        /// <summary>
        /// Components add themselves when enabled and leave when disabled, so Instance reads the
        /// earliest-enabled component that is still enabled.
        /// </summary>
        private static void Register(WeaponTooltipPreview instance, bool toggle)
        {
            if (toggle) Instances.Add(instance);
            else Instances.Remove(instance);
        }

        private void Start()
        {
            _routine = CoroutineHelper.StartCoroutine(InitAndRun());
        }

        private void OnEnable()
        {
            Register(this, true);
        }

        private void OnDisable()
        {
            Register(this, false);
        }

        public void SetUp(string characterId, string weaponId, string specialActionId)
        {
            if (!specialActionId.IsNullOrEmpty()) _specialActionTable.TryGetValueById(specialActionId, out _specialAction);
            else _specialAction = null;

            // The first sheet with a matching unique id wins. With no match, the previous sheet is
            // kept.
            foreach (CharacterSheet character in _playerCharacters.GetValue)
                if (character.UniqueId == characterId)
                {
                    _playerSheet = character;
                    break;
                }

            // Clears a pending kill so that a new Set revives a preview that was being stopped.
            _killed = false;
            _weaponSheet = _weaponsTable.GetWeapon(weaponId).Sheet;

            // A running loop picks up the new sheets on its next pass, so it is restarted only
            // after it has stopped, and the old handle is disposed first.
            if (CoroutineHelper.IsNullOrStopped(_routine))
            {
                _routine?.Dispose();
                _routine = CoroutineHelper.StartCoroutine(InitAndRun());
            }
        }

        /// <summary>
        /// Each call adds one reference for a matching TryKill to release. Nothing is counted when
        /// no component is registered.
        /// </summary>
        public static void Set(string characterId, string weaponId)
        {
            if (Instance == null) return;

            Instance.SetUp(characterId, weaponId, null);
            _refCount++;
        }

        public static void Set(string characterId, string weaponId, string specialActionId)
        {
            if (Instance == null) return;

            Instance.SetUp(characterId, weaponId, specialActionId);
            _refCount++;
        }

        /// <summary>
        /// Example: two Set calls make the count 2. The first TryKill leaves 1 and the preview runs
        /// on; the second reaches 0 and sets the kill flag.
        /// </summary>
        public static void TryKill()
        {
            if (Instance == null)
            {
                _refCount = 0;
                return;
            }

            _refCount--;

            if (_refCount <= 0)
            {
                _refCount = 0;
                Instance._killed = true;
            }
        }

        /// <summary>
        /// Stops regardless of the count and clears the chosen sheets, so a restart before a new
        /// SetUp exits at once. The caller can wait here until the running loop ends.
        /// </summary>
        public static IEnumerator KillAndWait()
        {
            WeaponTooltipPreview instance = Instance;
            if (instance == null) yield break;

            _refCount = 0;

            instance._killed = true;
            instance._playerSheet = null;
            instance._weaponSheet = null;
            instance._specialAction = null;

            yield return instance._routine;
        }

        /// <summary>
        /// Compresses the tilemap bounds, builds the navigation graph from the room, and registers
        /// both units as agents.
        /// </summary>
        private TacticMapGraph ComputeGraph()
        {
            _tilemap.CompressBounds();
            TacticMapGraph graph = new TacticMapGraph(TacticMapGraph.ComputeGraphImmediate(_room), _grid);
            graph.AddAgent(_playerUnit);
            graph.AddAgent(_targetUnit);
            return graph;
        }

        /// <summary>
        /// Does nothing when no character or weapon is chosen or when a kill is pending.
        /// </summary>
        private IEnumerator InitAndRun()
        {
            if (_playerSheet == null || _weaponSheet == null || _killed) yield break;

            if (!_initialized)
                yield return Init();

            if (!_killed) yield return RunAttack();
        }

        private IEnumerator Init()
        {
            _initialized = true;

            yield return _playerUnit.Init(_playerConfig, _playerSheet, _health, EDirection.Right);
            Node playerNode = Graph.GetNode(_playerUnit.transform.position, true);
            _playerUnit.SetNode(playerNode);
            yield return _playerUnit.View.ResetAnimation(EDirection.Right);
            yield return _playerUnit.View.OverrideAnimation(_playerSheet.Prefix, null, EDirection.Right);

            Node targetNode = Graph.GetNode(_targetUnit.transform.position, true);
            yield return _targetUnit.Init(_targetConfig, _targetSheet, _health, EDirection.Left);
            _targetUnit.SetNode(targetNode);

            _playerUnit.Show();
            _targetUnit.Show();
        }

        private IEnumerator RunAttack()
        {
            _room.SetAlpha(1);

            // Applies to the player unit any different character chosen through SetUp since the
            // last pass.
            if (_playerUnit.Sheet != _playerSheet)
            {
                yield return _playerUnit.SetSheet(_playerSheet, EDirection.Right);
                _playerUnit.Show();
            }

            if (_playerSheet == null || _weaponSheet == null || _killed) yield break;

            // When direct equipping fails, the weapon is added and equipped, and the unit's
            // bonuses and reloads are refreshed.
            if (!_equipWeapon.TryEquip(_playerUnit, _weaponSheet))
            {
                _equipWeapon.TryAdd(_weaponSheet, _playerUnit);
                _equipWeapon.TryEquip(_playerUnit, _weaponSheet);
                _equipWeapon.SetBonuses(_playerUnit, true);
                _equipWeapon.ReloadWeapons(_playerUnit);
            }

            AttackContext context = _attackFactory.CreateAttack(Graph, _playerUnit, _playerUnit.CurrentNode, _targetUnit.CurrentNode);

            if (context == null)
            {
                Debug.LogError("[WeaponTooltipPreview]Can't create the preview AttackContext\n" +
                    $"Player:[{_playerUnit?.CurrentNode}]{_playerUnit}\n" +
                    $"Target:[{_targetUnit?.CurrentNode}]{_targetUnit}");
                yield break;
            }

            yield return _attackManager.AttackVisualOnly(context);

            // Recurses to replay the attack until the kill flag is set, picking up any new sheets
            // from SetUp on each pass.
            if (!_killed) yield return RunAttack();
        }
    }
}
