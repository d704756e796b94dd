/*
 * Evaluates, formats and marks the kill-targets objective and its turn-limited variant. IsValid
 * gates the details and feedback paths, while TryFormat and TryEvaluate repeat the same two-type
 * reference check. Progress comes from GetTargetsCounts, which subtracts the enemy party's killed
 * targets from the map's target count. Evaluation fails once the turn limit is passed and
 * otherwise completes when no targets remain. Feedback places the same localized message on the
 * node of every living target.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "KillTargetsObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/KillTargetsObjectiveComputer")]
    internal class KillTargetsObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private CharacterParty _enemyParty = default;
        [SerializeField] private MissionObjectiveType _killTargets = default;
        [SerializeField] private MissionObjectiveType _killTargetsInXTurn = default;
        [SerializeField] private Characteristic _turnsCount = default;
        [SerializeField] private LocalizedStringHandler _localizedFeedback = default;
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;
        [SerializeField] private LocalizedStringHandler _localizedDescriptionXTurn = default;
        [SerializeField] private LocalizedStringHandler _localizedDetails = default;
        [SerializeField] private LocalizedStringHandler _localizedDetailsXTurns = default;
        [SerializeField] private LocalizeVariableDescription _turnsDescription = default;
        [SerializeField] private LocalizeVariableDescription _turnsLeftDescription = default;
        [SerializeField] private LocalizeVariableDescription _targetsRemainingDescription = default;
        [SerializeField] private LocalizeVariableDescription _targetsCountDescription = default;

        /// <summary>
        /// Created lazily and reused across calls; each caller sets Value before storing the
        /// variable in a handler and fetching the string.
        /// </summary>
        private IntVariable _turnsVar;
        private IntVariable _turnsLeftVar;
        private IntVariable _remainingVar;
        private IntVariable _countVar;
        
        private IntVariable TurnsVar => _turnsVar ??= new IntVariable();
        private IntVariable TurnsLeftVar => _turnsLeftVar ??= new IntVariable();
        private IntVariable RemainingVar => _remainingVar ??= new IntVariable();
        private IntVariable CountVar => _countVar ??= new IntVariable();
        
        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            if (!ReferenceEquals(objective.ObjectiveType, _killTargets) && !ReferenceEquals(objective.ObjectiveType, _killTargetsInXTurn))
            {
                formattedText = null;
                return false;
            }
            
            if (ReferenceEquals(objective.ObjectiveType, _killTargets))
            {
                formattedText = _localizedDescription.GetLocalizedString();
            }
            else
            {
                // The timed description shows the configured turn limit, passed through CountVar
                // under the turns smart key.
                CountVar.Value = objective.GetValue(_turnsCount);
                _localizedDescriptionXTurn[_turnsDescription.SmartKey] = CountVar;
                formattedText = _localizedDescriptionXTurn.GetLocalizedString();
            }
            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;
            // Details require a started flow because the counts read the live tactic map and the
            // enemy party.
            if (!_flow.HasStarted || !IsValid(objective))
            {
                return false;
            }

            // Both detail variants receive all four variables, so either string can reference any
            // of the turn and target keys.
            var localized = ReferenceEquals(objective.ObjectiveType, _killTargetsInXTurn) ? _localizedDetailsXTurns : _localizedDetails;

            GetTargetsCounts(out int total, out int killed, out int remaining);
            int turnCount = objective.GetValue(_turnsCount);
            TurnsVar.Value = turnCount;
            // Turns left come from the formatting context here, not from the flow's turn counter.
            TurnsLeftVar.Value = context.RemainingTurns;
            localized[_turnsDescription.SmartKey] = TurnsVar;
            localized[_turnsLeftDescription.SmartKey] = TurnsLeftVar;
            
            CountVar.Value = total;
            RemainingVar.Value = remaining;
            localized[_targetsCountDescription.SmartKey] = CountVar;
            localized[_targetsRemainingDescription.SmartKey] = RemainingVar;
            details = localized.GetLocalizedString();
            return true;
        }

        public override bool TryFillFeedbacks(MissionObjective objective, Dictionary<Node, string> feedbacks)
        {
            // Feedback is given for both variants and, unlike details, does not need a started
            // flow.
            if (!IsValid(objective))
            {
                return false;
            }
            
            // The using block disposes the pooled-list handle on exit, including on the return
            // inside it.
            using (PoolableList<CharacterInstance>.Pool(out List<CharacterInstance> alives))
            {
                _flow.TacticMap.FillTargetsAlive(alives);
                foreach (var target in alives)
                {
                    // Targets on the same node share one key, so the message is simply written
                    // again.
                    feedbacks[target.CurrentNode] = _localizedFeedback.GetLocalizedString();
                }
                return true;
            }
        }

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (!ReferenceEquals(objective.ObjectiveType, _killTargets) && !ReferenceEquals(objective.ObjectiveType, _killTargetsInXTurn))
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            int turnCount = objective.GetValue(_turnsCount);
            // Example: a limit of 4 fails from turn 5 onward even if every target is dead; a limit
            // of 0 disables the check for both types.
            if (turnCount > 0 && _flow.Turns > turnCount)
            {
                status = EObjectiveStatus.Failed;
                return true;
            }
            
            GetTargetsCounts(out _, out _, out int remaining);

            // Example: 4 targets with 4 killed gives 0 remaining and Completed; a negative
            // remaining also completes.
            if (remaining > 0)
            {
                status = EObjectiveStatus.OnGoing;
            }
            else
            {
                status = EObjectiveStatus.Completed;
            }
            return true;
        }

        private bool IsValid(MissionObjective objective)
        {
            // Because && binds tighter than ||, this rejects a null objective or a null type
            // first, then any type that is neither kill-targets variant.
            if (objective.IsNull() || objective.ObjectiveType.IsNull() || !ReferenceEquals(objective.ObjectiveType, _killTargets) && !ReferenceEquals(objective.ObjectiveType, _killTargetsInXTurn))
            {
                return false;
            }
            return true;
        }

        private void GetTargetsCounts(out int total, out int killed, out int remaining)
        {
            // Remaining is not clamped, so it can go below zero if killed exceeds total.
            total = _flow.TacticMap.GetTargetsCount();
            killed = _enemyParty.GetKilledTargets(_flow.TacticMap);
            remaining = total - killed;
        }
    }
}
