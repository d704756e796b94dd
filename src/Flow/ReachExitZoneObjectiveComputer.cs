/*
 * Evaluates and describes two exit-zone objective types: one with a turn limit, and one that
 * forbids losing units. Each method returns false for other objective types so that another
 * computer can handle them. TryEvaluate reads the turn limit and the required unit count from the
 * objective, then compares them with the flow's turn counter and the party's positions in the
 * tactic map's exit zone. The format methods write values into lazily created variables that stay
 * bound to the string handlers before they read the localized text.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "ReachExitZoneObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/" + nameof(ReachExitZoneObjectiveComputer))]
    internal class ReachExitZoneObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private MissionObjectiveType _reachExitZoneInXTurns = default;
        [SerializeField] private Characteristic _unitsToBringToTheExitCount = default;
        [SerializeField] private MissionObjectiveType _reachExitZoneNoUnitLoss = default;
        [SerializeField] private Characteristic _turnsCount = default;
        /// <summary>
        /// The party uses this so that units which can still be revived count toward the number of
        /// units still able to reach the exit.
        /// </summary>
        [SerializeField] private CanReviveComputer _canrevive = default;

        [Header("Localization")]
        [SerializeField] private LocalizedStringHandler _localizedDescriptionNoLoss = default;
        [SerializeField] private LocalizedStringHandler _localizedDescriptionXTurn = default;
        [SerializeField] private LocalizedStringHandler _localizedDetailsXTurn = default;
        [SerializeField] private LocalizeVariableDescription _countDescription = default;
        [SerializeField] private LocalizeVariableDescription _turnsDescription = default;
        [SerializeField] private LocalizeVariableDescription _turnsLeftDescription = default;

        /// <summary>
        /// Each variable is created on first use by its property and then reused, so only its value
        /// changes between calls.
        /// </summary>
        private IntVariable _countVar = null;
        private IntVariable _turnsVar = null;
        private IntVariable _turnsLeftVar = null;

        private IntVariable CountVar => _countVar ??= new();
        private IntVariable TurnsVar => _turnsVar ??= new();
        private IntVariable TurnsLeftVar => _turnsLeftVar ??= new();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            // Returning false hands the objective to another computer, and the OnGoing status here
            // only fills the out parameter.
            if ((objective.ObjectiveType != _reachExitZoneInXTurns) && (objective.ObjectiveType != _reachExitZoneNoUnitLoss))
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            // A turn limit of zero or less means there is no limit. A unit count of zero or less
            // switches to the whole-party rules further down.
            int turnsLimit = objective.GetValue(_turnsCount);
            int unitsToBringBack = objective.GetValue(_unitsToBringToTheExitCount);

            // The limit fails only once the counter passes it. With a limit of 5, turn 5 is still
            // allowed and turn 6 fails.
            if (turnsLimit > 0 && _flow.Turns > turnsLimit)
            {
                status = EObjectiveStatus.Failed;
                return true;
            }

            // When a count is required, only counts are compared, and the no-loss death check
            // below is never reached.
            if (unitsToBringBack > 0)
            {
                // The objective fails as soon as too few units remain alive or revivable to reach
                // the goal. For example, it fails with 3 required and only 2 left.
                if (unitsToBringBack > _playerParty.UnitsAliveOrReviveableCount(_canrevive))
                {
                    status = EObjectiveStatus.Failed;
                    return true;
                }

                // It completes once at least the required number stand in the exit zone, whatever
                // the other units are doing.
                if (_playerParty.UnitsInZoneCount(_flow.TacticMap.ExitZone) >= unitsToBringBack)
                {
                    status = EObjectiveStatus.Completed;
                    return true;
                }

                status = EObjectiveStatus.OnGoing;
                return true;
            }

            // Only the no-loss type checks for deaths, and it checks before the zone. A death
            // therefore fails the objective even if the whole party is already in the zone.
            if ((objective.ObjectiveType == _reachExitZoneNoUnitLoss) && _playerParty.HasAnyoneDied())
            {
                status = EObjectiveStatus.Failed;
                return true;
            }

            // Without a required count, every party member must be in the exit zone before the
            // objective completes.
            if (_playerParty.EveryoneIsInZone(_flow.TacticMap.ExitZone) == false)
            {
                status = EObjectiveStatus.OnGoing;
                return true;
            }

            status = EObjectiveStatus.Completed;
            return true;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            if ((objective.ObjectiveType != _reachExitZoneInXTurns) && (objective.ObjectiveType != _reachExitZoneNoUnitLoss))
            {
                formattedText = default;
                return false;
            }

            CountVar.Value = objective.GetValue(_unitsToBringToTheExitCount);

            if (objective.ObjectiveType == _reachExitZoneNoUnitLoss)
            {
                _localizedDescriptionNoLoss[_countDescription.SmartKey] = CountVar;
                // The no-loss text takes only the unit count and does not show the turn limit.
                formattedText = _localizedDescriptionNoLoss.GetLocalizedString(validate: false);
            }
            else
            {
                TurnsVar.Value = objective.GetValue(_turnsCount);

                _localizedDescriptionXTurn[_countDescription.SmartKey] = CountVar;
                _localizedDescriptionXTurn[_turnsDescription.SmartKey] = TurnsVar;
                formattedText = _localizedDescriptionXTurn.GetLocalizedString(validate: false);
            }

            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            // Details exist only for the turn-limit type and show the remaining turns taken from
            // the formatting context.
            if (objective.ObjectiveType != _reachExitZoneInXTurns)
            {
                details = default;
                return false;
            }

            TurnsLeftVar.Value = context.RemainingTurns;

            _localizedDetailsXTurn[_turnsLeftDescription.SmartKey] = TurnsLeftVar;
            details = _localizedDetailsXTurn.GetLocalizedString(validate: false);
            return true;
        }
    }
}
