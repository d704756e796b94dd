/*
 * Evaluates and formats mission objectives of the free-prisoners type for the tactic map. Each
 * overridden entry first checks by reference that the objective's type is the configured
 * _freePrisoners asset, and declines otherwise so other computers can handle it. Evaluation and
 * the details text share GetObjectivesCount. It compares the objective's target count against the
 * rescued count, and when no target is set it uses the number of matching prisoners on the map
 * instead. Texts are built by writing cached IntVariable instances into the localized string
 * handlers under their smart keys and then requesting the localized string.
 */
using System;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "FreePrisonersObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/FreePrisonersObjectiveComputer")]
    internal class FreePrisonersObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private MissionObjectiveType _freePrisoners = default;
        [SerializeField] private Characteristic _powsCount = default;
        [SerializeField] private PrisonerSheetsTable _prisonerObjectif = default;
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;
        [SerializeField] private LocalizedStringHandler _localizedDetails = default;
        [SerializeField] private LocalizeVariableDescription _powsRemainingDescription = default;
        [SerializeField] private LocalizeVariableDescription _powsCountDescription = default;

        /// <summary>
        /// Created lazily through the properties below and reused, so each call only updates Value
        /// on the same instance that the handlers hold under their smart keys.
        /// </summary>
        private IntVariable _remainingVar;
        private IntVariable _countVar;

        private IntVariable RemainingVar => _remainingVar ??= new IntVariable();
        private IntVariable CountVar => _countVar ??= new IntVariable();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (!ReferenceEquals(objective.ObjectiveType, _freePrisoners))
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            // Remaining is not clamped, so rescuing more than the target gives a negative value,
            // which the <= 0 test still treats as done. Example: a target of 0 with 3 matching
            // prisoners on the map and 1 rescued gives 3 - 1 = 2, so the objective stays OnGoing.
            GetObjectivesCount(objective, out _, out _, out int remaining);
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
            
            if (!ReferenceEquals(objective.ObjectiveType, _freePrisoners))
            {
                return false;
            }
            
            // The short description shows the raw characteristic value, without the fallback to
            // the map's prisoner count that details use.
            int objectiveCount = objective.GetValue(_powsCount);
            CountVar.Value = objectiveCount;
            _localizedDescription[_powsCountDescription.SmartKey] = CountVar;
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }        
        
        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;
            // Details need the flow to have started because they read the tactic map's prisoners
            // and its rescue count.
            if (!_flow.HasStarted)
            {
                return false;
            }
            
            if (!ReferenceEquals(objective.ObjectiveType, _freePrisoners))
            {
                details = null;
                return false;
            }
            GetObjectivesCount(objective, out int objectiveCount, out _, out int powsRemaining);

            RemainingVar.Value = powsRemaining;
            CountVar.Value = objectiveCount;
            
            _localizedDetails[_powsRemainingDescription.SmartKey] = RemainingVar;
            _localizedDetails[_powsCountDescription.SmartKey] = CountVar;
            details = _localizedDetails.GetLocalizedString();
            return true;
        }

        private void GetObjectivesCount(MissionObjective objective, out int objectiveCount, out int rescuedCount, out int remaining)
        {
            objectiveCount = objective.GetValue(_powsCount);
            int availableCount = CountObjectifs();
            // Zero or negative means no explicit target, so every prisoner on the map whose sheet
            // is in _prisonerObjectif must be freed.
            if (objectiveCount <= 0)
            {
                objectiveCount = availableCount;
            }
            rescuedCount = _flow.TacticMap.GetRescuedPrisonersCount(_prisonerObjectif);
            remaining = objectiveCount - rescuedCount;
        }

        private int CountObjectifs()
        {
            int count = 0;
            foreach (var prisoner in _flow.TacticMap.Prisoners)
            {
                if (_prisonerObjectif.Contains(prisoner.Sheet))
                {
                    count++;
                }
            }
            
            return count;
        }
    }
}
