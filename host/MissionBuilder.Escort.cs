using System.Collections.Generic;
using Rentetor.Tools.FSM;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;

namespace TacticMap.Host
{
    /// <summary>
    /// The escort: as each player turn ends the escorted unit walks by itself towards the exit squares (the flow's
    /// turn end holds its step in every mission; with no escort it does nothing); the evaluator holds the escort's
    /// computers. With --escort the yard has exit squares and an escort spawn point, and the mission's objectives are
    /// the escort's: bring it onto the exit squares, with its HP kept at or above a minimum.
    /// </summary>
    public partial class MissionBuilder
    {
        /// <summary>The escort's spawn point, and the HP the secondary objective keeps it at or above.</summary>
        public static readonly Vector2Int EscortCell = new Vector2Int(3, 4);
        public const int EscortMinimumHp = 5;

        /// <summary>The escorted unit's sheet, which every escort slot (factory, step, computers) reads.</summary>
        private CharacterSheet EscortSheet => Slot<CharacterSheet>("escortSheet");

        /// <summary>
        /// The escort's walk as each player turn ends (before the enemies act), and with --escort its sheet, spawn point,
        /// exit squares and objectives.
        /// </summary>
        private void BuildEscort()
        {
            AddPostProcessor(Slot<FlowPostProcess>("turnEnd"), One<EscortMoveFlowPostProcessor>());
            if (!Has("--escort"))
            {
                return;
            }

            // Rumi: no weapon, walks by itself; the player cannot select it.
            var sheet = EscortSheet;
            sheet.name = "Rumi";
            sheet.Set("_prefix", "Rumi");
            SetValues(sheet, (Slot<Characteristic>("health"), 10), (Slot<Characteristic>("movement"), 3), (Slot<Characteristic>("movementAction"), 1),
                (Slot<Characteristic>("attackAction"), 1), (Slot<Characteristic>("maxVerticalClimb"), 2));
            RegisterAnimations("Rumi", UnitAnimations);
            var config = new CharacterMissionConfig { character = sheet, weapons = new List<WeaponMissionConfig>(), abilities = new List<Rentetor.ValleLia.Abilities.Ability>() };
            One<CharacterInstanceFactory>().Set("_escortConfig", config).Set("_assistSheets", new List<CharacterSheet> { sheet });
            // The flow and the party read one list of the sheets the player does not select.
            var unselectable = Slot<CharacterList>("unselectableSheets");
            unselectable.Add(sheet);
            PlayerParty.Set("_unselectable", unselectable);

            BuildAssistsPanel();
            BuildExitSquares();
            Spawn<EscortSpawn>(_mission.RoomPrefab, "EscortSpawn", EscortCell);

            var escort = Objective("Escort Rumi", "escort");
            var hp = Objective("Keep Rumi's HP", "rumiHpObjective", (Slot<Characteristic>("minimumHP"), EscortMinimumHp));
            Slot<MissionSheetReference>("mission").Object
                .Set("_objectives", new List<MissionObjective> { escort })
                .Set("_secondaryObjectives", new List<MissionObjective> { hp });
        }

        /// <summary>
        /// The squad bar's assists (the list its splitter fills): one item per assist, with its name and HP.
        /// </summary>
        private void BuildAssistsPanel()
        {
            var prefab = UiObject("AssistItem", _prefabs);
            var view = prefab.Add("CharacterInstanceUI");
            Unbound(view, "_reference");
            prefab.Add("CharacterInstanceUIControllerItem").Set("_ui", view);
            UnitSummary(prefab.transform);
            var controller = UiObject("Assists", _mission.Ui).Add("CharacterInstanceUIController")
                .Set("_availableCharacters", Slot<CharacterInstanceList>("assists"));
            controller.Get("_pooler").Set("_prefab", prefab.GetComponent(Scene.FindType("CharacterInstanceUIControllerItem"))).Set("_root", controller.transform);
        }

        /// <summary>The escort's objective computers (reaching the exit; its HP kept), with their texts.</summary>
        private void AddEscortComputers(List<ScriptableObject> computers)
        {
            Slot("LocalizeVariableDescription", "minimumDescription").Set("_smartKey", "minimum");
            computers.Add(Scene.Asset("EscortObjectiveComputer", "EscortObjectiveComputer")
                .Set("_escortSheet", EscortSheet)
                .Set("_localizedDescription", Line(Texts, "Escort", "Bring Rumi to the exit")));
            computers.Add(Scene.Asset("RumiHpObjectiveComputer", "RumiHpObjectiveComputer")
                .Set("_escortSheet", EscortSheet)
                .Set("_localizedDescription", Line(Texts, "RumiHp", "Keep Rumi's HP at {minimum} or more")));
        }
    }
}
