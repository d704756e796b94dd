/*
 * Debug window for the tactic map that draws IMGUI foldouts of cheats and diagnostics and binds
 * input actions to the same cheats. DrawTool always offers the debug-UI toggle and the mission
 * panel. It shows the rendering panel only when an elevation focus asset is assigned, and the
 * flow, team and defeat panels only once the mission has started and debug mode is active. Each
 * input action and its matching button route to a Call* method, and each such method checks
 * CanUseCheat before touching parties, objectives or flow. Register forwards its toggle to every
 * input action together with a cached delegate. Strategic asset handling is left to subclasses
 * through two empty virtual hooks.
 */
using System;
using System.Collections;
using System.Text;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Rendering;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.IMGUI;
using Rentetor.Tools.Inputs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.InputSystem;
using Values;

namespace Rentetor.ValleLia.TacticMap {
    public class TacticMapAdminInterface : BaseAdminInterface {
        [SerializeField] private TacticMapFlowManager                _flow;
        [SerializeField] private ElevationFocusData                  _elevationFocus;
        [SerializeField] private CharacterParty                      _playerParty;
        [SerializeField] private CharacterParty                      _enemyParty;
        [SerializeField] private ObjectivesContextReference          _objectivesContext;
        [SerializeField] private ApplyAdrenaline                     _applyAdrenaline;
        [SerializeField] private EquipWeapon                         _equipWeapon;
        [SerializeField] private HealManager                         _healManager;
        [SerializeField] private DelayedHitsListValue                _delayedHits;
        [SerializeField] private Ability                             _power;
        [SerializeField] private UnitsTrackedData                    _trackedData;
        [SerializeField] private SpecialActionProxyList              _allStrategicAssets;
        [SerializeField] protected AbilityUsesCount                  _abilityUsesCount;
        [SerializeField] private OrthographicShadowFactory           _shadowFactory;
        [SerializeField] private StatusList                          _allStatus;
        [SerializeField] private StateActivator                      _victoryActivator;
        [SerializeField] private StateActivator                      _defeatActivator;
        [SerializeField] private InputActionValueRef                 _victoryAction;
        [SerializeField] private InputActionValueRef                 _defeatAction;
        [SerializeField] private InputActionValueRef                 _adrenalineShotAction;
        [SerializeField] private InputActionValueRef                 _surgeShotAction;
        [SerializeField] private InputActionValueRef                 _actionPointsAction;
        [SerializeField] private InputActionValueRef                 _rewindsAction;
        [SerializeField] private InputActionValueRef                 _removeActionPoints;

        /// <summary>
        /// Foldout states are static, so every instance of this window shares them and they persist
        /// when the window object is recreated.
        /// </summary>
        private static bool _drawMission          = false;
        private static bool _drawRendering        = false;
        private static bool _drawFlow             = true;
        private static bool _drawPlayerTeam       = true;
        private static bool _drawStrategicAssets  = false;
        private static bool _drawStatuses         = false;
        /// <summary>
        /// Holds one foldout flag per alive player unit, indexed by the unit's position in the list
        /// built in Statuses.
        /// </summary>
        private static bool[] _drawPlayerStatuses = new bool[3];
        private static bool _drawEnemyTeam        = false;
        private static bool _drawDefeat           = true;

        /// <summary>
        /// Set only by the toggle at the top of DrawTool; public and static, so it can be read
        /// without an instance.
        /// </summary>
        public static bool IsDebugActive { get; private set; }

        private static GUIStyle LabelStyle => RentetorGUIStyles.BoldTitleCentered;

        private Action<InputAction> _onPerformVictoryCallback;
        /// <summary>
        /// Created lazily once and then cached, so Register passes the same delegate instance on
        /// every call instead of converting the method group again; the other callback properties
        /// below follow the same pattern.
        /// </summary>
        private Action<InputAction> OnPerformVictoryCallback => _onPerformVictoryCallback ??= OnPerformVictory;

        private Action<InputAction> _onPerformDefeatCallback;
        private Action<InputAction> OnPerformDefeatCallback => _onPerformDefeatCallback ??= OnPerformDefeat;

        private Action<InputAction> _onPerformAdrenalineShotCallback;
        private Action<InputAction> OnPerformAdrenalineShotCallback => _onPerformAdrenalineShotCallback ??= OnPerformAdrenalineShot;

        private Action<InputAction> _onPerformSurgeShotCallback;
        private Action<InputAction> OnPerformSurgeShotCallback => _onPerformSurgeShotCallback ??= OnPerformSurgeShot;

        private Action<InputAction> _onPerformActionPointsCallback;
        private Action<InputAction> OnPerformActionPointsCallback => _onPerformActionPointsCallback ??= OnPerformActionPoints;

        private Action<InputAction> _onPerformRewindsCallback;
        private Action<InputAction> OnPerformRewindsCallback => _onPerformRewindsCallback ??= OnPerformRewinds;

        private Action<InputAction> _onPerformRemoveActionPointsCallback;
        private Action<InputAction> OnPerformRemoveActionPointsCallback => _onPerformRemoveActionPointsCallback ??= OnPerformRemoveActionPoints;

        protected override bool CanActivate => true;

        protected override void DrawTool(int windowID) {
            // This toggle is drawn before any gate, so it stays available even before the mission
            // starts.
            IsDebugActive = GUILayout.Toggle(IsDebugActive, "Show entities debug UI");
            _drawMission = IMGUIUtility.Foldout(_drawMission, "Mission", Color.blue, DrawMission);
            // The rendering panel dereferences _elevationFocus, so it is drawn only when that
            // reference is assigned.
            if (_elevationFocus.IsNotNull()) {
                _drawRendering = IMGUIUtility.Foldout(_drawRendering, "Rendering", Color.cyan, RenderControls);
            }
            // From here on, panels need a started mission and active debug mode; when either is
            // missing, CheckDebugMode draws its own fallback label or Victory button.
            if (!CheckDebugMode()) {
                return;
            }
            _drawFlow = IMGUIUtility.Foldout(_drawFlow, "Flow", Color.yellow, FlowControls);
            _drawPlayerTeam = IMGUIUtility.Foldout(_drawPlayerTeam, "Player Team", Color.green, PlayerTeamControls);
            _drawEnemyTeam = IMGUIUtility.Foldout(_drawEnemyTeam, "Enemy Team", Color.red, EnemyControls);
            _drawDefeat = IMGUIUtility.Foldout(_drawDefeat, "Defeat", Color.magenta, DefeatControls);
        }

        /// <summary>
        /// Base registration runs first; then each input action is bound or unbound according to
        /// toggle, always with the same cached callback instance.
        /// </summary>
        protected override void Register(bool toggle) {
            base.Register(toggle);
            _victoryAction.SafeRegisterPerform(OnPerformVictoryCallback, toggle);
            _defeatAction.SafeRegisterPerform(OnPerformDefeatCallback, toggle);
            _adrenalineShotAction.SafeRegisterPerform(OnPerformAdrenalineShotCallback, toggle);
            _surgeShotAction.SafeRegisterPerform(OnPerformSurgeShotCallback, toggle);
            _actionPointsAction.SafeRegisterPerform(OnPerformActionPointsCallback, toggle);
            _rewindsAction.SafeRegisterPerform(OnPerformRewindsCallback, toggle);
            _removeActionPoints.SafeRegisterPerform(OnPerformRemoveActionPointsCallback, toggle);
        }

        private void DrawMission() {
            // Nothing is drawn, not even the header, until objectives exist.
            var objectives = _flow.Objectives;
            if (objectives == null) {
                return;
            }
            var mission = objectives.Mission;
            GUILayout.Label("Mission Ids", RentetorGUIStyles.BoldTitleCentered);
            using (new GUILayout.HorizontalScope()) {
                // Returning inside the using still disposes the horizontal scope, which keeps
                // GUILayout's begin and end calls balanced; without a mission, the room list and
                // the copy button are skipped.
                if (!mission.IsNotNull()) {
                    GUILayout.Label("No Mission", RentetorGUIStyles.BoldLabel);
                    return;
                }
                var uniqueId = mission.UniqueId;
                GUILayout.Label($"ID: {uniqueId}", RentetorGUIStyles.BoldLabel);
            }
            for (var i = 0; i < _flow.TilemapGraph.RoomsContext.Rooms.Count; i++) {
                var entry = _flow.TilemapGraph.RoomsContext.Rooms[i];
                using (new GUILayout.HorizontalScope()) {
                    var infos = RoomInfos(entry);
                    GUILayout.Label($"Room[{i}]: {infos}", RentetorGUIStyles.BoldLabel);
                }
            }
            // Rebuilds the same mission and room lines as plain text, with each room tab-indented,
            // puts that text on the system clipboard and logs what was copied.
            if (GUILayout.Button(new GUIContent("Copy IDs", "Copy the mission Ids to the Clipboard"), GUILayout.ExpandWidth(false))) {
                var builder = new StringBuilder();
                builder.Append($"Mission ID: {mission.UniqueId}").AppendLine()
                    .Append($"Mission Name: {mission.DisplayName}").AppendLine()
                    .Append($"Rooms[{_flow.TilemapGraph.RoomsContext.Rooms.Count}]").AppendLine();
                for (var i = 0; i < _flow.TilemapGraph.RoomsContext.Rooms.Count; i++) {
                    var entry = _flow.TilemapGraph.RoomsContext.Rooms[i];
                    using (new GUILayout.HorizontalScope()) {
                        var infos = RoomInfos(entry);
                        builder.Append('\t').Append($"Room[{i}]:").Append(infos).AppendLine();
                    }
                }
                GUIUtility.systemCopyBuffer = builder.ToString();
                Debug.Log($"Copy [{GUIUtility.systemCopyBuffer}] to the Clipboard.");
            }
        }
        
        /// <summary>
        /// Describes one room: its room id, followed by a tab and the picked profile name, but only
        /// when the room is revealed and has a profile config.
        /// </summary>
        private string RoomInfos(MissionPathEntry entry) {
            using (PoolableStringBuilder.Pool(out StringBuilder builder)) {
                builder.Append(entry.roomId);
                if (_flow.TacticMap.RevealedRoomsContext.TryGetRoom(entry, out var room)) {
                    if (room.RoomInstance.PickedRoomProfileConfig.IsNotNull()) {
                        // Only the text before the first dot is kept, so a config named "A.B"
                        // shows as "A"; a name with no dot is kept whole.
                        builder.Append('\t').Append("Profile: ").Append(room.RoomInstance.PickedRoomProfileConfig.name.Split('.')[0]);
                    }
                }
                // ToString runs before the using ends, so the text is copied out before the
                // builder goes back to the pool.
                return builder.ToString();
            }
        }

        private void RenderControls() {
            var lastValue = _elevationFocus.Enable;
            _elevationFocus.Enable = GUILayout.Toggle(lastValue, "Elevation Focus", RentetorGUIStyles.ButtonToggle);
            // The map view is cleared and redrawn only when the toggle actually changed, not on
            // every GUI pass.
            if (_elevationFocus.Enable != lastValue) {
                _flow.TacticMap.ClearAllView();
                _flow.TacticMap.RedrawView();
            }
            if (GUILayout.Button("Toogle shadow caster view")) {
                _shadowFactory.ToggleCasterView();
            }
            if (GUILayout.Button("Toogle receiver view")) {
                _shadowFactory.ToggleReceiverView();
            }
            if (GUILayout.Button("Toogle Volumes optimisation")) {
                _shadowFactory.ToogleShadowOptimisationMode();
            }
            if (GUILayout.Button("force refresh shadows")) {
                _shadowFactory.CallOnValueChange();
            }
        }
        
        /// <summary>
        /// Draws a waiting label as a side effect when the mission has not started, so call it only
        /// during GUI drawing.
        /// </summary>
        private bool CheckIfMissionHasStarted() {
            if (!_flow.HasStarted) {
                GUILayout.Label("Waiting for mission to start");
                return false;
            }
            return true;
        }
        
        private bool CheckDebugMode() {
            if (!CheckIfMissionHasStarted()) {
                return false;
            }
            // Without debug mode only a Victory button is offered; it still works because
            // CallVictory uses the looser CanUseCheat(true) gate.
            if (!ActiveDebug) {
                if (GUILayout.Button("Victory")) {
                    CallVictory();
                }
                return false;
            }
            return true;
        }

        private void FlowControls() {
            if (GUILayout.Button("Victory")) {
                CallVictory();
            }
            // The && short-circuits, so the Reveal button is not drawn at all when there is no
            // next room; the reveal itself runs as a coroutine through Run.
            if (_flow.TilemapGraph.HasNextRoom && GUILayout.Button("Reveal")) {
                Run(_flow.ForceRevealNextRoom(true, true));
            }
            // Requires at least two revealed rooms, so this button never removes the only
            // remaining room.
            if (_flow.TilemapGraph.RevealedRooms.SafeCount() > 1 && GUILayout.Button("Remove last room")) {
                var lastRoom = _flow.TilemapGraph.RevealedRooms.Last();
                Run(_flow.FocusAndRemoveRoom(lastRoom));
            }
        }
        
        /// <summary>
        /// There are two gate levels. With activeOnly, only an active window is required
        /// (CallVictory uses this). Otherwise the window must be active, debug mode must be on and
        /// the mission must have started.
        /// </summary>
        private bool CanUseCheat(bool activeOnly) {
            if (activeOnly) {
                return Active;
            }
            return Active && ActiveDebug && _flow.HasStarted;
        }

        private void DefeatControls() {
            if (GUILayout.Button("Defeat")) {
                CallDefeat();
            }
        }
        
        private void CallVictory() {
            if (!CanUseCheat(true)) {
                return;
            }
            // Objectives are forced to completed first, and then the victory activator is asked to
            // advance the flow.
            _objectivesContext.Object.SetStatuses(EObjectiveStatus.Completed, EObjectiveStatus.Completed);
            _victoryActivator.RequestNextState();
        }
        
        private void CallDefeat() {
            if (!CanUseCheat(false)) {
                return;
            }
            _defeatActivator.RequestNextState();
        }

        private void PlayerTeamControls() {
            PlayerShots();
            PlayerRefill();
            _drawStrategicAssets = IMGUIUtility.Foldout(_drawStrategicAssets, "Strategic Assets", StrategicAssets);
            _drawStatuses = IMGUIUtility.Foldout(_drawStatuses, "Statuses", Statuses);
        }

        private void PlayerShots() {
            using (new GUILayout.HorizontalScope()) {
                if (GUILayout.Button("Adrenaline Shot")) {
                    CallAdrenalineShot();
                }
                if (GUILayout.Button("Surge Shot")) {
                    CallSurgeShot();
                }
                if (GUILayout.Button("Power Shot")) {
                    // This button has no CanUseCheat check, and it affects only player units that
                    // have the _power ability.
                    foreach (var character in _playerParty.Instances.EnumerateUnitsWithAbility(_power)) {
                        _applyAdrenaline.SetMaxPower(character);
                    }
                }
            }
        }
        
        private void CallAdrenalineShot() {
            if (!CanUseCheat(false)) {
                return;
            }
            foreach (var character in _playerParty.Instances) {
                // Adds a fixed 10 adrenaline to each player party instance; CallSurgeShot does the
                // same with surge.
                _applyAdrenaline.AddAdrenaline(character, 10);
            }
        }
        
        private void CallSurgeShot() {
            if (!CanUseCheat(false)) {
                return;
            }
            foreach (var character in _playerParty.Instances) {
                _applyAdrenaline.AddSurge(character, 10);
            }
        }

        private void PlayerRefill() {
            using (new GUILayout.HorizontalScope()) {
                GUILayout.Label("Refill");
                if (GUILayout.Button("Ammo")) {
                    foreach (var character in _playerParty.Instances) {
                        // Each player unit gets one magazine and then has its weapons reloaded.
                        _equipWeapon.AddMagazines(character, 1);
                        _equipWeapon.ReloadWeapons(character);
                    }
                }
                if (GUILayout.Button("HP")) {
                    foreach (var character in _playerParty.Instances) {
                        // Heals each player unit by a flat 1000.
                        _healManager.Heal(character, 1000);
                    }
                }
                if (GUILayout.Button("Action Points")) {
                    CallActionPoints();
                }
                if (GUILayout.Button("Rewinds")) {
                    CallRewinds();
                }
            }
        }
        
        private void CallActionPoints() {
            if (!CanUseCheat(false)) {
                return;
            }
            // Action points are refilled by running, as a coroutine, each player unit's NewTurn.
            Run(NewTurn());
        }
        
        private void CallRewinds() {
            if (!CanUseCheat(false)) {
                return;
            }
            _trackedData.ClearRewinds();
        }

        private void StrategicAssets() {
            if (GUILayout.Button("Clear")) {
                ClearStrategicAssets();
            }
            // The grid spans 90% of the window width; when an asset is picked, its uses count is
            // cleared first and then the subclass hook adds it.
            if (ImguiGridLayout.ButtonGrid(WindowRect.width * .9f, _allStrategicAssets.GetValue, t => t.DisplayName, out var strategicAsset)) {
                _abilityUsesCount.ClearUsesCount(strategicAsset);
                AddStrategicAsset(strategicAsset);
            }
        }

        private void Statuses() {
            // The pooled list of alive player units is returned to the pool when the using ends.
            using (_playerParty.PoolActualPlayerUnitsAlive(out var list)) {
                for (int i = 0; i < list.Count; i++) {
                    var unit = list[i];
                    // unit is declared inside the loop body, so each foldout's lambda captures its
                    // own unit rather than a shared loop variable.
                    _drawPlayerStatuses[i] = IMGUIUtility.Foldout(_drawPlayerStatuses[i], unit.DisplayName, () => {
                        if (ImguiGridLayout.ButtonGrid(WindowRect.width * .9f, _allStatus.GetValue, t => t.DisplayName, out var status)) {
                            // Picking a status toggles it: a status the unit already has is passed
                            // with false, and any other status with true.
                            if (unit.HasStatus(status)) {
                                unit.AddStatus(status, false);
                            } else {
                                unit.AddStatus(status, true);
                            }
                        }
                    });
                }
            }
        }
        
        /// <summary>
        /// Empty hook for subclasses, called by the Clear button.
        /// </summary>
        protected virtual void ClearStrategicAssets() {
        }
        
        /// <summary>
        /// Empty hook for subclasses, called after the picked asset's uses count has been cleared.
        /// </summary>
        protected virtual void AddStrategicAsset(SpecialActionProxy strategicAsset) {
        }
        
        /// <summary>
        /// Yields each player unit's NewTurn one after another, in party order.
        /// </summary>
        private IEnumerator NewTurn() {
            foreach (var character in _playerParty.Instances) {
                yield return character.NewTurn();
            }
        }
        
        private void EnemyControls() {
            if (GUILayout.Button("Kill all enemies")) {
                foreach (var character in _enemyParty.Instances) {
                    // Kills each enemy party instance immediately; this button has no CanUseCheat
                    // check.
                    character.KillImmediate(true);
                }
            }
            if (GUILayout.Button("Remove action points")) {
                CallRemoveActionPoints();
            }
            if (GUILayout.Button("Clear Delayed Hits")) {
                _delayedHits.ClearAll();
                _flow.TacticMap.ClearView();
            }
        }

        private void CallRemoveActionPoints() {
            if (!CanUseCheat(false)) {
                return;
            }
            foreach (var character in _enemyParty.Instances) {
                // Each enemy party instance has both its movement points and its attack points set
                // to zero.
                character.SetMovementActionPoints(0);
                character.SetAttackPoints(0);
            }
        }

        /// <summary>
        /// Like every handler below, this one ignores presses until the mission has started and
        /// then calls the same Call* method as the matching button, so the CanUseCheat gate still
        /// applies.
        /// </summary>
        private void OnPerformVictory(InputAction inputAction) {
            if (!_flow.HasStarted) {
                return;
            }
            CallVictory();
        }

        private void OnPerformDefeat(InputAction inputAction) {
            if (!_flow.HasStarted) {
                return;
            }
            CallDefeat();
        }

        private void OnPerformAdrenalineShot(InputAction inputAction) {
            if (!_flow.HasStarted) {
                return;
            }
            CallAdrenalineShot();
        }

        private void OnPerformSurgeShot(InputAction inputAction) {
            if (!_flow.HasStarted) {
                return;
            }
            CallSurgeShot();
        }

        private void OnPerformActionPoints(InputAction inputAction) {
            if (!_flow.HasStarted) {
                return;
            }
            CallActionPoints();
        }

        private void OnPerformRewinds(InputAction inputAction) {
            if (!_flow.HasStarted) {
                return;
            }
            CallRewinds();
        }

        private void OnPerformRemoveActionPoints(InputAction inputAction) {
            if (!_flow.HasStarted) {
                return;
            }
            CallRemoveActionPoints();
        }
    }
}
