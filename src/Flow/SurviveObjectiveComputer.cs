/*
 * Evaluates three survival objective types: at least one survivor for a number of turns, the whole
 * team for a number of turns, and the whole team with no turn count. TryEvaluate tries the
 * one-survivor rules first and then the whole-team rules, and returns false only when neither
 * matches the type. With a positive turn count, an objective resolves once the flow's turn counter
 * passes that count. Without one, it resolves only after the main objective stops being ongoing,
 * and only if this objective is the flow's secondary objective. The format methods write the turn
 * count or the remaining turns into lazily created localization variables before they read the
 * text.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Characteristic = Rentetor.ValleLia.Characteristics.Characteristic;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "SurviveObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/" + nameof(SurviveObjectiveComputer))]
    internal class SurviveObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private CharacterParty _playerParty = default;
        [SerializeField] private MissionObjectiveType _surviveOneSurvivorXTurn = default;
        [SerializeField] private MissionObjectiveType _surviveWholeTeamXTurn = default;
        [SerializeField] private MissionObjectiveType _surviveWholeTeam = default;
        [SerializeField] private Characteristic _turnsCount = default;
        /// <summary>
        /// The party uses this so that units that can still be revived keep it from counting as
        /// wiped out.
        /// </summary>
        [SerializeField] private CanReviveComputer _canrevive = default;

        [Header("Localization")]
        [SerializeField] private LocalizedStringHandler _localizedDescriptionOneSurvivorXTurn = default;
        [SerializeField] private LocalizedStringHandler _localizedDescriptionWholeTeam = default;
        [SerializeField] private LocalizedStringHandler _localizedDescriptionWholeTeamXTurn = default;
        [SerializeField] private LocalizedStringHandler _localizedDetailsXTurn = default;
        [SerializeField] private LocalizeVariableDescription _turnsDescription = default;
        [SerializeField] private LocalizeVariableDescription _turnsLeftDescription = default;

        private IntVariable _countVar = null;
        private IntVariable _remainingVar = null;

        /// <summary>
        /// Holds the number of turns to survive for the description text, and stays bound to
        /// whichever handler received it.
        /// </summary>
        private IntVariable CountVar => _countVar ??= new();
        private IntVariable RemainingVar => _remainingVar ??= new();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            // The whole-team helper runs only when the one-survivor helper rejects the type. Each
            // helper sets status, so the last helper that ran decides the result.
            if (TryEvaluateOneSurvivor(objective, out status) == false && TryEvaluateWholeTeam(objective, out status) == false)
                return false;

            return true;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            if (objective.ObjectiveType != _surviveOneSurvivorXTurn && objective.ObjectiveType != _surviveWholeTeam && objective.ObjectiveType != _surviveWholeTeamXTurn)
            {
                formattedText = default;
                return false;
            }

            // The variant without turns uses fixed text with no variables.
            if (objective.ObjectiveType == _surviveWholeTeam)
            {
                formattedText = _localizedDescriptionWholeTeam.GetLocalizedString();
            }
            else
            {
                // Both turn-based variants fill the same turns placeholder and differ only in the
                // handler they use.
                var localization = objective.ObjectiveType == _surviveOneSurvivorXTurn ? _localizedDescriptionOneSurvivorXTurn : _localizedDescriptionWholeTeamXTurn;
                var turnsToSurvive = objective.GetValue(_turnsCount);

                CountVar.Value = turnsToSurvive;
                localization[_turnsDescription.SmartKey] = CountVar;
                formattedText = localization.GetLocalizedString();
            }

            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            // Details showing the remaining turns exist only for the two turn-based variants.
            if (objective.ObjectiveType != _surviveOneSurvivorXTurn && objective.ObjectiveType != _surviveWholeTeamXTurn)
            {
                details = default;
                return false;
            }

            RemainingVar.Value = context.RemainingTurns;
            _localizedDetailsXTurn[_turnsLeftDescription.SmartKey] = RemainingVar;
            details = _localizedDetailsXTurn.GetLocalizedString();
            return true;
        }

        private bool TryEvaluateOneSurvivor(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _surviveOneSurvivorXTurn)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            int turnsToSurvive = objective.GetValue(_turnsCount);

            // A party with nobody alive or revivable fails at once, whatever the turn count.
            if (_playerParty.HasLostAllUnits(_canrevive))
            {
                status = EObjectiveStatus.Failed;
                return true;
            }

            // With 3 turns to survive, turns 1 to 3 stay ongoing and turn 4 resolves. The result
            // is completed if anyone is alive, and failed if the only units left are revivable but
            // not alive.
            if (turnsToSurvive > 0)
            {
                if (_flow.Turns > turnsToSurvive)
                {
                    if (_playerParty.IsAnyoneAlive())
                        status = EObjectiveStatus.Completed;
                    else
                        status = EObjectiveStatus.Failed;
                }
                else
                {
                    status = EObjectiveStatus.OnGoing;
                }

                return true;
            }

            // Without a turn count, the objective waits for the main objective to end. It resolves
            // only when it is the flow's secondary objective and otherwise stays ongoing.
            if (_flow.Objectives.MainStatus != EObjectiveStatus.OnGoing && _flow.Objectives.SecondaryObjective == objective)
            {
                if (_playerParty.IsAnyoneAlive())
                    status = EObjectiveStatus.Completed;
                else
                    status = EObjectiveStatus.Failed;
            }
            else
            {
                status = EObjectiveStatus.OnGoing;
            }

            return true;
        }

        private bool TryEvaluateWholeTeam(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _surviveWholeTeamXTurn && objective.ObjectiveType != _surviveWholeTeam)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            int turnsToSurvive = objective.GetValue(_turnsCount);

            // Any lost unit fails the whole-team variants at once, before the turns are checked.
            if (_playerParty.HasLostAnyUnit())
            {
                status = EObjectiveStatus.Failed;
                return true;
            }

            if (turnsToSurvive > 0)
            {
                if (_flow.Turns > turnsToSurvive)
                {
                    // When the turn window ends, any death gives Failed and no death gives
                    // Completed.
                    if (_playerParty.HasAnyoneDied())
                        status = EObjectiveStatus.Failed;
                    else
                        status = EObjectiveStatus.Completed;
                }
                else
                {
                    status = EObjectiveStatus.OnGoing;
                }

                return true;
            }

            if (_flow.Objectives.MainStatus != EObjectiveStatus.OnGoing && _flow.Objectives.SecondaryObjective == objective)
            {
                if (_playerParty.HasAnyoneDied())
                    status = EObjectiveStatus.Failed;
                else
                    status = EObjectiveStatus.Completed;
            }
            else
            {
                status = EObjectiveStatus.OnGoing;
            }

            return true;
        }
    }
}
