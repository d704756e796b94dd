/*
 * Decides and describes a mission objective that is met once enough enemies have been killed in
 * total. TryEvaluate, TryFormat and TryFormatDetails each first check that the objective's type
 * matches the configured one, and otherwise return false so another computer can handle the
 * objective. The required count comes from a characteristic on the objective and the kill total
 * from the tracked units data. GetObjectivesCount combines the two for both evaluation and the
 * details text. Each string is built by writing reused integer variables into a localized string
 * under their smart keys.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.Localization;
using Rentetor.ValleLia.Characters;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "KillXEnemiesObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/KillXEnemiesObjectiveComputer")]
    public class KillXEnemiesObjectiveComputer : MissionObjectiveComputer
    {

        [SerializeField] private TacticMapFlowManager _flow;

        [SerializeField] private MissionObjectiveType _killXEnemies;

        [SerializeField] private Characteristic _enemiesToKillCount;

        [SerializeField] private UnitsTrackedData _unitsData;

        [SerializeField] private LocalizedStringHandler _localizedDescription;

        [SerializeField] private LocalizedStringHandler _localizedDetails;

        [SerializeField] private LocalizeVariableDescription _remainingDescription;
        [SerializeField] private LocalizeVariableDescription _countDescription;
        

        /// <summary>
        /// Each variable is created lazily by the property below and then reused, so a call only
        /// updates the Value of the object already placed in the localized string.
        /// </summary>
        private IntVariable _remainingVar;
        private IntVariable _countVar;

        private IntVariable RemainingVar => _remainingVar ??= new IntVariable();
        private IntVariable CountVar => _countVar ??= new IntVariable();


        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _killXEnemies)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }
            
            GetObjectivesCount(objective, out _, out var remaining);

            // This method reports only OnGoing or Completed. For example, 5 required and 5 total
            // frags gives remaining 0, so the status is Completed.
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

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context,
            out string formattedText)
        {
            formattedText = null;
            if (objective.ObjectiveType != _killXEnemies)
            {
                return false;
            }

            // The description shows the raw required count from the objective, with no kills
            // subtracted.
            int count = objective.GetValue(_enemiesToKillCount);

            CountVar.Value = count;

            _localizedDescription[_countDescription.SmartKey] = CountVar;
            formattedText = _localizedDescription.GetLocalizedString();

            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;
            // Details are produced only after the flow has started; before that, false is returned
            // and details stays null.
            if (!_flow.HasStarted || objective.ObjectiveType != _killXEnemies)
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
            int killed = _unitsData.TotalFrags();
            // Clamped at zero so the value never goes negative: 4 required with 6 frags gives -2,
            // which becomes 0.
            remaining = objectiveCount - killed;
            remaining = Mathf.Max(remaining, 0);
        }
    }
}
