/*
 * Runs a mission objective to keep a minimum number of miners alive for a set number of turns.
 * Both thresholds are characteristics read from the objective, while the live miner and turn
 * counts come from the flow manager and its tactic map. TryEvaluate compares surviving miners and
 * elapsed turns against those thresholds. The two formatting methods write the turn and miner
 * values into localized strings through lazily created, reused integer variables.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Objectives;
using UnityEngine;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.Localization;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "ProtectMinersObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/ProtectMinersObjectiveComputer")]
    internal class ProtectMinersObjectiveComputer : MissionObjectiveComputer
    {

        [SerializeField] private TacticMapFlowManager _flow;

        [SerializeField] private MissionObjectiveType _protectMinersMinimum;

        [SerializeField] private Characteristic _minersToProtect;
        [SerializeField] private Characteristic _turnsCount;

        [Header("Localization")] [SerializeField]
        private LocalizedStringHandler _localizedDescription;

        [SerializeField] private LocalizedStringHandler _localizedDetails;

        [SerializeField] private LocalizeVariableDescription _countDescription;
        [SerializeField] private LocalizeVariableDescription _turnsDescription;
        [SerializeField] private LocalizeVariableDescription _turnsLeftDescription;

        private IntVariable _countVar;
        private IntVariable _turnsVar;
        private IntVariable _turnsLeftVar;

        private IntVariable CountVar => _countVar ??= new IntVariable();
        private IntVariable TurnsVar => _turnsVar ??= new IntVariable();
        private IntVariable TurnsLeftVar => _turnsLeftVar ??= new IntVariable();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _protectMinersMinimum)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }


            // Survivors are the map's miner total minus the miners killed; only remaining is used
            // for the decision.
            GetMinersCounts(out int total, out int killed, out int remaining);

            int minersToProtect = objective.GetValue(_minersToProtect);
            int turnsCount = objective.GetValue(_turnsCount);

            // Failure is tested first, so losing too many miners on the final turn reports Failed
            // rather than Completed. Example: 5 miners with 2 killed leaves 3, which still meets a
            // minimum of 3, while a third death fails the objective.
            if (remaining < minersToProtect)
            {
                status = EObjectiveStatus.Failed;
            }
            else if (_flow.Turns > turnsCount)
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
            if (objective.ObjectiveType != _protectMinersMinimum)
            {
                return false;
            }

            // The description shows the configured totals, the miners to keep and the turns to
            // last, rather than live progress.
            int turns = objective.GetValue(_turnsCount);
            TurnsVar.Value = turns;
            int count = objective.GetValue(_minersToProtect);
            CountVar.Value = count;
            _localizedDescription[_countDescription.SmartKey] = CountVar;
            _localizedDescription[_turnsDescription.SmartKey] = TurnsVar;

            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;
            // Details are produced only after the flow has started; before that, false is returned
            // with details still null.
            if (!_flow.HasStarted || objective.ObjectiveType != _protectMinersMinimum)
            {
                return false;
            }

            int turns = objective.GetValue(_turnsCount);
            TurnsVar.Value = turns;
            
            // Turns left come from the formatting context, not from _flow.Turns.
            TurnsLeftVar.Value = context.RemainingTurns;

            _localizedDetails[_turnsDescription.SmartKey] = TurnsVar;
            _localizedDetails[_turnsLeftDescription.SmartKey] = TurnsLeftVar;
            details = _localizedDetails.GetLocalizedString();
            return true;
        }

        private void GetMinersCounts(out int total, out int killed, out int remaining)
        {
            total = _flow.TacticMap.GetAllMinersCount();
            killed = _flow.TacticMap.MinersKilledCount();
            remaining = total - killed;
        }
    }
}
