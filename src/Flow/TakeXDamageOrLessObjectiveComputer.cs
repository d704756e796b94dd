/*
 * Tracks an objective that caps the total damage taken by the player's units, using per-unit
 * tracked data. Its text shows the cap and the running total. GetObjectivesCount feeds both
 * TryEvaluate and TryFormatDetails, so the status and the displayed numbers come from the same
 * sum. Going over the cap fails the objective at any time. Otherwise it completes only when the
 * main objective completes.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Characteristic = Rentetor.ValleLia.Characteristics.Characteristic;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class TakeXDamageOrLessObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private CharacterParty _playerParty = default;
        /// <summary>
        /// Provides each unit's accumulated damage total, which the summing helper reads.
        /// </summary>
        [SerializeField] private UnitsTrackedData _unitsData = default;
        [SerializeField] private MissionObjectiveType _objectiveType = default;
        [SerializeField] private Characteristic _maximumDamage = default;

        [Header("Localization")]
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;
        [SerializeField] private LocalizedStringHandler _localizedDetails = default;
        [SerializeField] private LocalizeVariableDescription _remainingDescription = default;
        [SerializeField] private LocalizeVariableDescription _countDescription = default;

        private IntVariable _remainingVar = null;
        private IntVariable _countVar = null;

        private IntVariable RemainingVar => _remainingVar ??= new();
        private IntVariable CountVar => _countVar ??= new();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _objectiveType)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            GetObjectivesCount(objective, out var objectiveCount, out var suffered);

            // Reaching the cap exactly is allowed: with a cap of 10, a total of 10 passes and 11
            // fails. This check runs before the main-status check, so going over the cap fails the
            // objective even after the main objective completes.
            if (suffered > objectiveCount)
            {
                status = EObjectiveStatus.Failed;
            }
            else if (_flow.Objectives.MainStatus == EObjectiveStatus.Completed)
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
            formattedText = default;

            if (objective.ObjectiveType != _objectiveType)
                return false;

            var maxDamageCount = objective.GetValue(_maximumDamage);
            CountVar.Value = maxDamageCount;
            _localizedDescription[_countDescription.SmartKey] = CountVar;
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = default;

            // No details are given before the flow has started.
            if (_flow.HasStarted == false || objective.ObjectiveType != _objectiveType)
                return false;

            GetObjectivesCount(objective, out var objectiveCount, out var suffered);

            // RemainingVar receives the damage taken so far, and CountVar receives the cap from
            // the objective.
            RemainingVar.Value = suffered;
            CountVar.Value = objectiveCount;
            _localizedDetails[_remainingDescription.SmartKey] = RemainingVar;
            _localizedDetails[_countDescription.SmartKey] = CountVar;
            details = _localizedDetails.GetLocalizedString();
            return true;
        }

        /// <summary>
        /// Sums damage over the party's actual player units inside a pooled list that is released
        /// when the using block ends. An empty party gives a total of zero.
        /// </summary>
        private void GetObjectivesCount(MissionObjective objective, out int objectiveCount, out int suffered)
        {
            using (_playerParty.PoolActualPlayerUnits(out var units))
            {
                var sufferedCount = 0;

                foreach (var unit in units)
                {
                    // Damage taken by assist units never counts toward the cap.
                    if (_playerParty.IsAssist(unit))
                        continue;

                    sufferedCount += _unitsData.GetTotalSufferedDamage(unit);
                }

                objectiveCount = objective.GetValue(_maximumDamage);
                suffered = sufferedCount;
            }
        }
    }
}
