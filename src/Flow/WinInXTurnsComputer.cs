/*
 * Evaluates and formats a mission objective that must be won within a turn limit read from the
 * objective. It fails once the flow's turn count passes the limit, completes when the main
 * objectives status is completed, and otherwise stays ongoing. The description shows the limit.
 * Once the flow has started, the details also show the turns left, counting the current turn and
 * never going below zero.
 */
using System;
using System.Linq;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools.Localization;
using Rentetor.Tools.References;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "WinInXTurnsComputer", menuName = "ValleLia/TacticMap/Objectives/WinInXTurnsComputer")]
    public class WinInXTurnsComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private ObjectivesContextReference _objectives;
        [SerializeField] private MissionObjectiveType _winInXTurns;
        [SerializeField] private Characteristic _turnsCount;

        [SerializeField] private LocalizedStringHandler _localizedDescription;
        [SerializeField] private LocalizedStringHandler _localizedDetails;
        [SerializeField] private LocalizeVariableDescription _turnsDescription;
        [SerializeField] private LocalizeVariableDescription _turnsLeftDescription;

        private IntVariable _turnsVar;
        private IntVariable _turnsLeftVar;

        private IntVariable TurnsVar => _turnsVar ??= new IntVariable();
        private IntVariable TurnsLeftVar => _turnsLeftVar ??= new IntVariable();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            // Other objective types are left to other computers.
            if (objective.ObjectiveType != _winInXTurns)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            var maximumTurns = objective.GetValue(_turnsCount);
            // Example: with a limit of 10, turn 10 is still allowed and turn 11 fails.
            if (_flow.Turns > maximumTurns)
                status = EObjectiveStatus.Failed;
            else if (_objectives.Object.MainStatus == EObjectiveStatus.Completed)
                status = EObjectiveStatus.Completed;
            else
                status = EObjectiveStatus.OnGoing;
            return true;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            if (objective.ObjectiveType != _winInXTurns)
            {
                formattedText = null;
                return false;
            }

            TurnsVar.Value = objective.GetValue(_turnsCount);
            _localizedDescription[_turnsDescription.SmartKey] = TurnsVar;

            formattedText = _localizedDescription.GetLocalizedString();

            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;

            // Turns left are only shown after the flow has started.
            if (!_flow.HasStarted || objective.ObjectiveType != _winInXTurns)
                return false;

            var maximumTurns = objective.GetValue(_turnsCount);
            TurnsVar.Value = maximumTurns;

            // The +1 counts the current turn: with a limit of 10 on turn 10 this gives 1, and on
            // turn 12 it gives -1, which the next line clamps to 0.
            var turnsLeft = maximumTurns - _flow.Turns + 1;
            turnsLeft = Mathf.Max(0, turnsLeft);
            TurnsLeftVar.Value = turnsLeft;

            _localizedDetails[_turnsDescription.SmartKey] = TurnsVar;
            _localizedDetails[_turnsLeftDescription.SmartKey] = TurnsLeftVar;

            details = _localizedDetails.GetLocalizedString();

            return true;
        }
    }
}
