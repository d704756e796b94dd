using System.Collections.Generic;
using System.Linq;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Difficulty;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using TMPro;
using UnityEngine.UI;

namespace TacticMap.Host
{
    public partial class MissionBuilder
    {
        /// <summary>The rewinds a mission allows at the host's difficulty.</summary>
        public const int RewindsPerMission = 2;

        /// <summary>
        /// The rewind: the difficulty played and its rewinds per mission, the save taken as each player turn starts, the
        /// rewind button (from idle back to idle while rewinds are left: the turn's start is put back, then the units
        /// are refreshed as after any action) and the counter of rewinds left.
        /// </summary>
        private void BuildRewind()
        {
            var normal = Scene.Asset<DifficultySetting>("Normal");
            Slot<DifficultySettingReference>("currentDifficulty").SetObject(normal);
            Slot<RewindsDifficultyTable>("rewindsDifficultyTable").Set("_settings", new List<RewindsDifficultyTable.Settings>
            {
                new RewindsDifficultyTable.Settings { difficulty = normal, rewindsPerMission = RewindsPerMission },
            });

            // A restore finds the enemies' sheets and the units' abilities and statuses by their ids.
            One<EnemySheetsTable>().Get<List<EnemySheet>>("_sheets").Add(_gruntEnemy);
            var abilities = One<AbilitiesTable>().Get<List<AbilitiesTable.Entry>>("_entries");
            foreach (var ability in PlayerParty.GetValue.SelectMany(config => config.abilities).Distinct())
            {
                abilities.Add(new AbilitiesTable.Entry().Set("_ability", ability));
            }
            One<StatusesTable>().Get<List<Status>>("_items").AddRange(_assets.Values.OfType<Status>());

            var turnStartSave = One<TurnStartSaveFlowPostProcessor>();
            AddPostProcessor(Slot<FlowPostProcess>("turnStart"), turnStartSave);

            var idle = _mission.States["Idle"];
            var button = Scene.Object("RewindButton", _mission.Ui).Add<Button>();
            _mission.Buttons["rewind"] = button;
            var rewind = Activator(idle.transform.parent, "ButtonStateActivator", idle, idle).Set("_button", button);
            rewind.name = "RewindActivator";
            rewind.Set("_conditions", new List<FsmCondition> { (FsmCondition)Scene.Asset("HasRewindsLeftCondition", "HasRewindsLeftCondition") });
            Transition(rewind, "RewindTransition");
            Transition(rewind, "FlowPostProcessTransition").Set("_postProcess", Slot<FlowPostProcess>("afterAction"));

            var view = Scene.Object("Rewinds", _mission.Ui);
            var count = Scene.Object("RewindsLeft", view.transform);
            view.Add("RewindsView")
                .Set("_hasUsesLeft", view.Add<BoolTarget>())
                .Set("_usesLeft", count.Add<IntTarget>().Set("_text", count.Add<TextMeshProUGUI>()));
        }
    }
}
