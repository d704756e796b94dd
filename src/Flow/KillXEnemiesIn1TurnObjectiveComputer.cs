/*
 * Handles an objective that asks for a number of enemy kills within a single turn. The target
 * comes from a characteristic on the objective, and progress comes from the frags that the tracked
 * units data reports for the current turn. Evaluation and the details text share
 * GetObjectivesCount, while the short description shows only the target.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class KillXEnemiesIn1TurnObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private UnitsTrackedData _unitsData = default;
        [SerializeField] private MissionObjectiveType _objectiveType = default;
        [SerializeField] private Characteristic _enemiesToKillCount = default;
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;
        [SerializeField] private LocalizedStringHandler _localizedDetails = default;
        [SerializeField] private LocalizeVariableDescription _remainingDescription = default;
        [SerializeField] private LocalizeVariableDescription _countDescription = default;
        
        /// <summary>
        /// Lazily created and reused; Value is set before each variable is stored in a handler and
        /// the string is read.
        /// </summary>
        private IntVariable _remainingVar;
        private IntVariable _countVar;

        private IntVariable RemainingVar => _remainingVar ??= new IntVariable();
        private IntVariable CountVar => _countVar ??= new IntVariable();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (!ReferenceEquals(objective.ObjectiveType, _objectiveType))
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            GetObjectivesCount(objective, out _, out int remaining);
            // Remaining is already clamped at zero, so <= 0 here means the target was reached.
            if (remaining <= 0)
            {
                status = EObjectiveStatus.Completed;
            }
            else
            {
                status = EObjectiveStatus.OnGoing;
            }
            return true;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            formattedText = null;
            
            if (!ReferenceEquals(objective.ObjectiveType, _objectiveType))
            {
                return false;
            }
            
            // The description uses the characteristic value as it is, with no fallback when it is
            // zero.
            int objectiveCount = objective.GetValue(_enemiesToKillCount);
            CountVar.Value = objectiveCount;
            _localizedDescription[_countDescription.SmartKey] = CountVar;
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;
            // Details are withheld until the flow has started; the short description has no such
            // check.
            if (!_flow.HasStarted)
            {
                return false;
            }
            
            if (!ReferenceEquals(objective.ObjectiveType, _objectiveType))
            {
                return false;
            }
            
            GetObjectivesCount(objective, out int objectiveCount, out int remaining);

            RemainingVar.Value = remaining;
            CountVar.Value = objectiveCount;
            
            _localizedDetails[_remainingDescription.SmartKey] = RemainingVar;
            _localizedDetails[_countDescription.SmartKey] = CountVar;
            details = _localizedDetails.GetLocalizedString();
            return true;
        }

        private void GetObjectivesCount(MissionObjective objective, out int objectiveCount, out int remaining)
        {
            objectiveCount = objective.GetValue(_enemiesToKillCount);
            // Progress is the value returned by TotalFragsThisTurn, not a running total kept here.
            int killed = _unitsData.TotalFragsThisTurn();
            remaining = objectiveCount - killed;
            // Clamping keeps the displayed remaining at zero or above. Example: a target of 3 with
            // 5 frags gives 3 - 5 = -2, shown as 0 and evaluated as Completed.
            remaining = Mathf.Max(remaining, 0);
        }
    }
}
