/*
 * Evaluates and formats the kill-all-enemies objective and its turn-limited variant. Both types
 * share TryEvaluate. It first fails the objective once the turn-limit characteristic is exceeded,
 * and otherwise completes it when the enemy party has no instances left. The short description for
 * the timed variant takes its turn value from the formatting context. The details text instead
 * derives turns left from the flow's current turn count.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "KillAllEnemiesObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/KillAllEnemiesObjectiveComputer")]
    internal class KillAllEnemiesObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private CharacterParty _enemyParty = default;
        [SerializeField] private MissionObjectiveType _killAllEnemies = default;
        [SerializeField] private MissionObjectiveType _killAllEnemiesInXTurn = default;
        [SerializeField] private Characteristic _turnsCount = default;
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;
        [SerializeField] private LocalizedStringHandler _localizedDescriptionXTurn = default;
        [SerializeField] private LocalizedStringHandler _localizedDetailsXTurn = default;
        [SerializeField] private LocalizeVariableDescription _turnsDescription = default;
        [SerializeField] private LocalizeVariableDescription _turnsLeftDescription = default;
        
        /// <summary>
        /// Lazily created and reused; their Value is set just before they are stored in a handler
        /// and the string is fetched.
        /// </summary>
        private IntVariable _turnsVar;
        private IntVariable _turnsLeftVar;
        
        private IntVariable TurnsVar => _turnsVar ??= new IntVariable();
        private IntVariable TurnsLeftVar => _turnsLeftVar ??= new IntVariable();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (!ReferenceEquals(objective.ObjectiveType, _killAllEnemies) && !ReferenceEquals(objective.ObjectiveType, _killAllEnemiesInXTurn))
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            // The limit is checked for either type whenever the characteristic is above zero, and
            // before the enemy check, so a wipe on a turn past the limit still counts as Failed.
            // Example: a limit of 5 fails from turn 6 onward; turn 5 is still allowed.
            int turnCount = objective.GetValue(_turnsCount);
            if (turnCount > 0 && _flow.Turns > turnCount)
            {
                status = EObjectiveStatus.Failed;
                return true;
            }

            // An empty instance list counts as every enemy killed.
            if (_enemyParty.Instances.IsNullOrEmpty())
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
            if (!ReferenceEquals(objective.ObjectiveType, _killAllEnemies) && !ReferenceEquals(objective.ObjectiveType, _killAllEnemiesInXTurn))
            {
                formattedText = null;
                return false;
            }
            
            // The untimed type uses a fixed string with no variables.
            if (ReferenceEquals(objective.ObjectiveType, _killAllEnemies))
            {
                formattedText = _localizedDescription.GetLocalizedString();
            }
            else
            {
                TurnsVar.Value = context.RemainingTurns;
                _localizedDescriptionXTurn[_turnsDescription.SmartKey] = TurnsVar;
                formattedText = _localizedDescriptionXTurn.GetLocalizedString();
            }
            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details)
        {
            details = null;
            // Only the timed type has a details text.
            if (!_flow.HasStarted || !ReferenceEquals(objective.ObjectiveType, _killAllEnemiesInXTurn))
            {
                return false;
            }

            int turnCount = objective.GetValue(_turnsCount);
            TurnsVar.Value = turnCount;

            // The +1 counts the current turn as still usable. Example: a limit of 5 on turn 3
            // gives 5 - 3 + 1 = 3 turns left, turn 5 gives 1, and turn 7 gives -1, which the next
            // line clamps to 0.
            int turnLeft = turnCount - _flow.Turns + 1;
            turnLeft = Mathf.Max(0, turnLeft);
            TurnsLeftVar.Value = turnLeft;

            _localizedDetailsXTurn[_turnsDescription.SmartKey] = TurnsVar;
            _localizedDetailsXTurn[_turnsLeftDescription.SmartKey] = TurnsLeftVar;
            details = _localizedDetailsXTurn.GetLocalizedString();
            return true;
        }
    }
}
