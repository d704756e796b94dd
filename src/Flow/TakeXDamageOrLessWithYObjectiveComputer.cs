/*
 * Evaluates and formats a mission objective that caps the damage one player unit may take.
 * TryFormat picks a player sheet from the formatting context and stores it in Pick. TryEvaluate
 * and TryFormatDetails resolve Pick to an instance in the player party and read its total suffered
 * damage from the tracked data, so they depend on an earlier TryFormat call. The objective fails
 * once the damage exceeds the cap, completes when the main objective completes, and otherwise
 * stays ongoing.
 */
using UnityEngine;
using Rentetor.ValleLia.Missions;
using Rentetor.Tools.Localization;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Objectives;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class TakeXDamageOrLessWithYObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private UnitsTrackedData _unitsData;
        [SerializeField] private MissionObjectiveType _objectiveType;
        [SerializeField] private Rentetor.ValleLia.Characteristics.Characteristic _maximumDamage;

        [Header("Localization")]
        [SerializeField] private LocalizedStringHandler _localizedDescription;
        [SerializeField] private LocalizedStringHandler _localizedDetails;
        [SerializeField] private LocalizeVariableDescription _character;
        [SerializeField] private LocalizeVariableDescription _remainingDescription;
        [SerializeField] private LocalizeVariableDescription _countDescription;

        private StringVariable _unitVar;

        private IntVariable _remainingVar;
        private IntVariable _countVar;

        private StringVariable UnitVar => _unitVar ??= new StringVariable();

        private IntVariable RemainingVar => _remainingVar ??= new IntVariable();
        private IntVariable CountVar => _countVar ??= new IntVariable();

        /// <summary>
        /// Picked sheet shared between formatting and evaluation; it is assigned only in TryFormat.
        /// </summary>
        CharacterSheet Pick { get; set; }

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            // Returning false leaves objectives of other types to other computers.
            if (objective.ObjectiveType != _objectiveType)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            GetObjectivesCount(objective, out var unit, out var objectiveCount, out var suffered);
            // With no resolved unit the objective is reported as handled but still ongoing.
            if (unit.IsNull())
            {
                status = EObjectiveStatus.OnGoing;
                return true;
            }

            // Example: with a cap of 5, suffering 6 fails the objective, while suffering 5 leaves
            // the status to the main objective.
            if (suffered > objectiveCount)
                status = EObjectiveStatus.Failed;
            else if(_flow.Objectives.MainStatus == EObjectiveStatus.Completed)
                status = EObjectiveStatus.Completed;
            else
                status = EObjectiveStatus.OnGoing;

            return true;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            formattedText = null;

            if (objective.ObjectiveType != _objectiveType)
                return false;

            // The cap comes from the objective's characteristic value.
            int totalCount = objective.GetValue(_maximumDamage);

            var unit = GetUnit(context);
            // Pick is overwritten on every call, even with null, and the context may return a
            // different player each time.
            Pick = unit;

            if (unit.IsNull())
                return false;

            // Uses the sheet's display name, while the details text uses unit.Sheet.
            UnitVar.Value = unit.LocalizedDisplayName.GetLocalizedString();
            CountVar.Value = totalCount;

            _localizedDescription[_character.SmartKey] = UnitVar;
            _localizedDescription[_countDescription.SmartKey] = CountVar;

            formattedText = _localizedDescription.GetLocalizedString();

            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;

            if (!_flow.HasStarted || objective.ObjectiveType != _objectiveType)
                return false;

            GetObjectivesCount(objective, out var unit, out var objectiveCount, out var suffered);
            // Details are also skipped when the cap is zero or negative.
            if (unit.IsNull() || objectiveCount <= 0)
                return false;

            UnitVar.Value = unit.Sheet.LocalizedDisplayName.GetLocalizedString();
            // This variable receives the damage suffered so far, not a remaining amount.
            RemainingVar.Value = suffered;
            CountVar.Value = objectiveCount;

            _localizedDetails[_character.SmartKey] = UnitVar;
            _localizedDetails[_remainingDescription.SmartKey] = RemainingVar;
            _localizedDetails[_countDescription.SmartKey] = CountVar;

            details = _localizedDetails.GetLocalizedString();
            return true;
        }

        private void GetObjectivesCount(MissionObjective objective, out CharacterInstance unit, out int objectiveCount, out int suffered)
        {
            unit = GetUnitInstance();
            // No unit counts as zero damage.
            if (unit.IsNull())
                suffered = 0;
            else
                suffered = _unitsData.GetTotalSufferedDamage(unit);

            objectiveCount = objective.GetValue(_maximumDamage);
        }
        private CharacterSheet GetUnit(ObjectivesFormattingContext context)
        {
            return context.GetRandomPlayer();
        }

        private CharacterInstance GetUnitInstance()
        {
            // The lookup result is not checked; callers test the returned instance with IsNull.
            _playerParty.TryGetUnit(Pick, out var instance);
            return instance;
        }
    }
}
