/*
 * Evaluates an escort objective by scanning every player party instance whose sheet is the escort
 * sheet, counting how many there are, how many are dead, and how many living ones stand in the
 * map's exit zone. The objective is Completed when the exit zone count reaches the total, Failed
 * as soon as any escort is dead, and OnGoing otherwise. TryGetObjectiveEntity returns the escort
 * unit from the party and falls back to the base class when there is none. TryFormat gives a fixed
 * localized description.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "EscortObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/EscortObjectiveComputer")]
    internal class EscortObjectiveComputer : MissionObjectiveComputer {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterSheet _escortSheet;

        [SerializeField] private MissionObjectiveType _escort;
        [SerializeField] private LocalizedStringHandler _localizedDescription;

        #region Evaluate
        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status) {
            if (objective.ObjectiveType != _escort) {
                status = EObjectiveStatus.OnGoing;
                return false;
            }
            
            var exitZone = _flow.TacticMap.ExitZone;

            int instancesCount = 0;
            int exitZoneCount = 0;
            int deadCount = 0;
            foreach (var instance in _playerParty.AllInstances) {
                // Instances with no sheet, or with a different sheet, are not escorts and are left
                // out of every count.
                if (instance.Sheet == null || instance.Sheet != _escortSheet) {
                    continue;
                }

                ++instancesCount;
                // A dead escort is never tested against the exit zone, so it cannot add to
                // exitZoneCount.
                if (!instance.Alive) {
                    ++deadCount;
                    continue;
                }

                if (!exitZone.Contains(instance.CurrentNode)) {
                    continue;
                }

                ++exitZoneCount;
            }

            int maxInstances = instancesCount;
            // The completion check comes first. For example, two escorts both in the exit zone
            // give Completed, and with no escorts at all 0 >= 0 also gives Completed.
            if (exitZoneCount >= maxInstances) {
                status = EObjectiveStatus.Completed;
            } else if (instancesCount - deadCount < maxInstances) {
                status = EObjectiveStatus.Failed;
            } else {
                status = EObjectiveStatus.OnGoing;
            }
            
            return true;
        }
        
        public override bool TryGetObjectiveEntity(MissionObjective objective, out SEntity entity) {
            // The base class handles the call when the type differs or the party has no unit for
            // the escort sheet.
            if (objective.ObjectiveType != _escort || !_playerParty.TryGetUnit(_escortSheet, out var instance)) {
                return base.TryGetObjectiveEntity(objective, out entity);
            }
            
            entity = instance;
            return true;
        }
        #endregion

        #region Formatting
        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText) {
            if (objective.ObjectiveType != _escort) {
                formattedText = null;
                return false;
            }
            
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }
        #endregion
    }
}
