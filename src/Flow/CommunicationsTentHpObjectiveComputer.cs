/*
 * Tracks an objective that fails when the communications tent falls below a minimum HP read from
 * the objective's characteristic. TryEvaluate checks the tent first: if there is no tent, or it is
 * inactive, has no Destructible module, is dead or is under the minimum, the objective fails.
 * Otherwise its status follows the main objective in the shared objectives context, becoming
 * Completed only once that is completed. TryFormat puts the minimum into the localized description
 * through a reused variable.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenuAttribute(fileName = "CommunicationsTentHpObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/CommunicationsTentHpObjectiveComputer")]
    internal class CommunicationsTentHpObjectiveComputer : MissionObjectiveComputer {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private ObjectivesContextReference _objectives;
        [SerializeField] private MissionObjectiveType _tentHpObjective;
        [SerializeField] private Characteristics.Characteristic _minimumHP;
        [SerializeField] private LocalizedStringHandler _localizedDescription;
        [SerializeField] private LocalizeVariableDescription _minimumDescription;

        private IntVariable _minimumVar;

        /// <summary>
        /// Created once and reused, so each TryFormat call only updates its Value.
        /// </summary>
        private IntVariable MinimumVar => _minimumVar ?? (_minimumVar = new());

        #region Format
        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText) {
            formattedText = null;
            if (objective.ObjectiveType != _tentHpObjective) {
                return false;
            }

            var minimum = objective.GetValue(_minimumHP);
            MinimumVar.Value = minimum;
            _localizedDescription[_minimumDescription.SmartKey] = MinimumVar;
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }
        #endregion

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status) {
            if (objective.ObjectiveType != _tentHpObjective) {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            var minimum = objective.GetValue(_minimumHP);
            // The failure check runs before the main-status check, so a tent below the minimum
            // fails even when the main objective is already complete. For example, with a minimum
            // of 50, HP 49 gives Failed and HP 50 moves on to the main status. A missing tent
            // fails whatever the minimum is.
            if (!TryGetTent(out int tentHP) || tentHP < minimum) {
                status = EObjectiveStatus.Failed;
                return true;
            }

            // The tent alone never completes this objective. It stays OnGoing until the main
            // objective reports Completed.
            status = _objectives.Object.MainStatus == EObjectiveStatus.Completed ? EObjectiveStatus.Completed : EObjectiveStatus.OnGoing;
            return true;
        }

        private bool TryGetTent(out int tentHP) {
            // The using declaration returns the pooled list when the method exits, on every return
            // path.
            using var props = _flow.TacticMap.PoolPropModules<CommunicationsTent>(out var tents);
            tentHP = 0;
            if (tents.IsNullOrEmpty()) {
                return false;
            }

            // Only the first tent found is checked, and any others are ignored.
            var tent = tents[0];
            if (!tent.Active || !tent.TryGetModule(out Destructible tentHealth)) {
                return false;
            }

            // A dead tent makes TryGetTent return false, so the objective fails even with a
            // minimum of 0.
            if (!tentHealth.Alive) {
                return false;
            }

            tentHP = tentHealth.CurrentHP;

            return true;
        }
    }
}
