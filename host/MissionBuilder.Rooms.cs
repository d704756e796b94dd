using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace TacticMap.Host
{
    /// <summary>
    /// The rules rooms and missions bring to the flow: the turn start brings the enemy reinforcements of the revealed
    /// rooms and plans the next ones, the mission's end settles the player's reinforcement points; and the missions
    /// that use them: --reinforcements (the yard is topped up with Grunts on its reinforcement points), --timed-room
    /// (the yard lasts a few turns, opens the depot by itself, then drops), --exit (the squad leaves by the yard's
    /// exit squares, behind which no room lies).
    /// </summary>
    public partial class MissionBuilder
    {
        /// <summary>The yard's reinforcement points and its caps: living enemies at most, arrivals a turn at most.</summary>
        public static readonly Vector2Int[] ReinforcementCells = { new Vector2Int(6, 0), new Vector2Int(7, 7) };
        public const int MaxEnemiesAlive = 3;
        public const int MaxSpawnsPerTurn = 1;

        /// <summary>The timed yard: the turns it lasts, and those after which the depot opens by itself.</summary>
        public const int TimedRoomTurns = 3;
        public const int AutomaticRevealTurns = 1;

        /// <summary>The exit mission: the turns it allows and the units to bring onto the exit squares.</summary>
        public const int ExitTurns = 3;
        public const int UnitsToBring = 1;

        /// <summary>The steps and views of the rooms' rules, then the mission the options ask for.</summary>
        private void BuildRoomRules()
        {
            var turnStart = Slot<FlowPostProcess>("turnStart");
            // An arrival lands with an effect of the fx table; the incubators that may stand in for the enemies are loaded
            // up front.
            var spawn = One("SpawnEnemyReinforcementsFlowPostProcessor")
                .Set("_onTouchGroundFx", new Rentetor.ValleLia.Fx.FxHandle().Set("_anim", "landing"))
                .Set("_incubatorRef", new AssetReferenceT<MsTile>("incubator tile"));
            AddEffects("landing fx", "landing");
            var incubator = Scene.Asset<MsTile>("Incubator");
            incubator.sprite = NewSprite("incubator");
            Addressables.Register("incubator tile", incubator);
            turnStart.Set("_postProcessors", new[] { spawn, One("ComputeEnemyReinforcementsFlowPostProcessor") }
                .Concat(turnStart.Get<List<FlowPostProcessor>>("_postProcessors")));
            One<EnemySheetsTable>().Set("_sheets", new List<EnemySheet> { _gruntEnemy });

            // Before the banner and the flow's reset, the mission's end commits the reinforcement points it cost.
            foreach (var (activatorName, slot) in new[] { ("VictoryActivator", "victory"), ("DefeatActivator", "defeat") })
            {
                var activator = FlowActivator(activatorName);
                var transition = (TransitionView)activator.gameObject.Add("FlowPostProcessTransition");
                transition.Set("_postProcess", Slot<FlowPostProcess>(slot).Set("_postProcessors", new[] { One("ReinforcementMissionEndFlowPostProcessor") }));
                activator.Get<List<TransitionView>>("_transitions").Insert(0, transition);
            }

            if (Has("--reinforcements"))
            {
                BuildReinforcements();
            }

            if (Has("--timed-room"))
            {
                BuildTimedRoom();
            }

            if (Has("--exit"))
            {
                BuildExit();
            }
        }

        /// <summary>
        /// The yard's reinforcements (Grunts, up to the caps) on its reinforcement points, and the view of how many
        /// arrive next turn.
        /// </summary>
        private void BuildReinforcements()
        {
            var room = _mission.RoomPrefab;
            var config = Scene.Asset<EnemyReinforcementsConfig>("Yard reinforcements")
                .Set("_enemies", new List<EnemySheet> { _gruntEnemy })
                .Set("_maxEnemiesAlive", MaxEnemiesAlive)
                .Set("_maxSpawnsPerTurn", MaxSpawnsPerTurn);
            room.GetComponent<Room>().Set("_reinforcements", config);
            foreach (var cell in ReinforcementCells)
            {
                Spawn<EnemyReinforcementSpawnPoint>(room, $"ReinforcementSpawn {cell.x},{cell.y}", cell);
            }

            GameObject UiObject(string name, Transform parent)
            {
                var uiObject = new GameObject(name, typeof(RectTransform));
                uiObject.transform.SetParent(parent, false);
                return uiObject;
            }

            var panel = UiObject("EnemyReinforcements", _mission.Ui);
            panel.Add("EnemyReinforcementsContextUi").Set("_reference", Slot<EnemyReinforcementsContextReference>("enemyReinforcements"));
            var view = UiObject("SpawnsNextTurn", panel.transform);
            var label = UiObject("Label", view.transform);
            label.Add<TextMeshProUGUI>().text = "Enemies arriving next turn:";
            var count = UiObject("Count", view.transform);
            var text = count.Add<TextMeshProUGUI>();
            var shown = view.Add<BoolTarget>().Set("_activeWhenTrue", new List<GameObject> { label, count });
            view.Add("EnemyReinforcementsContextSpawnsNextTurnView")
                .Set("_hasSpawnsNextTurn", shown)
                .Set("_spawnsNextTurn", view.Add<IntTarget>().Set("_text", text));
        }

        /// <summary>
        /// The yard lasts TimedRoomTurns turns and opens the depot by itself after AutomaticRevealTurns: after the
        /// player's turn, the room behind a run-out timer is revealed, then each timed room tilts, or drops on its last
        /// turn.
        /// </summary>
        private void BuildTimedRoom()
        {
            var yard = _mission.RoomPrefab.GetComponent<Room>().Set("_durationInTurns", TimedRoomTurns);
            var reveal = System.Activator.CreateInstance(typeof(Room).GetNestedType("AutomaticReveal", System.Reflection.BindingFlags.NonPublic), true)
                .Set("direction", ExitDirection)
                .Set("turns", AutomaticRevealTurns);
            yard.Get<IList>("_automaticReveals").Add(reveal);
            // The camera looks at the yard's centre as it tilts and drops.
            Spawn<FocusPoint>(_mission.RoomPrefab, "FocusPoint", new Vector2Int(RoomSize / 2, RoomSize / 2));

            UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.AddTable("Rooms").AddEntry("TurnsLeft", "{turnsLeft} turn(s) before the room drops");
            Slot("LocalizeVariableDescription", "turnsLeftDescription").Set("_smartKey", "turnsLeft");
            var drop = One("DropLimitedDurationRoomsFlowPostProcessor")
                .Set("_feedback", new Rentetor.Tools.Localization.LocalizedStringHandler("Rooms", "TurnsLeft"));
            Slot<FlowPostProcess>("turnEnd").Set("_postProcessors", new[] { One("ExitZoneTimerPostProcessor"), drop });
        }

        /// <summary>The yard's exit squares, with no room behind them.</summary>
        private void BuildExitSquares()
        {
            foreach (var cell in ExitCells)
            {
                Spawn<ExitZoneNode>(_mission.RoomPrefab, $"Exit {cell.x},{cell.y}", cell).direction = ExitDirection;
            }
        }

        /// <summary>
        /// The yard's exit squares with no room behind them, and the main objective of bringing units onto them within
        /// a number of turns (the objective's values).
        /// </summary>
        private void BuildExit()
        {
            BuildExitSquares();
            var turns = Slot<Characteristic>("turnsCount");
            var units = Slot<Characteristic>("unitsToBringToTheExitCount");
            var objective = Objective("Reach the exit", "reachExitZoneInXTurns", (turns, ExitTurns), (units, UnitsToBring));
            Slot<MissionSheetReference>("mission").Object.Set("_objectives", new List<MissionObjective> { objective });
        }
    }
}
