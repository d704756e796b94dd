/*
 * Evaluates an objective that requires a party unit, found by the escort character sheet, to keep
 * at least a minimum HP. The objective succeeds only when the main objective completes, and its
 * description shows that minimum. Failure is checked before success, so falling below the
 * threshold or losing the unit fails the objective whatever the main status is.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "RumiHpObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/" + nameof(RumiHpObjectiveComputer))]
    internal class RumiHpObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private ObjectivesContextReference _objectives = default;
        [SerializeField] private CharacterParty _playerParty = default;
        [SerializeField] private CharacterSheet _escortSheet = default;
        [SerializeField] private MissionObjectiveType _rumiHpObjective = default;
        [SerializeField] private Characteristic _minimumHP = default;

        [Header("Localization")]
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;
        [SerializeField] private LocalizeVariableDescription _minimumDescription = default;

        private IntVariable _minimumVar = null;

        /// <summary>
        /// The variable is created once and stays bound to the description handler, so later calls
        /// only update its value.
        /// </summary>
        private IntVariable MinimumVar => _minimumVar ??= new();

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _rumiHpObjective)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            int minimumHP = objective.GetValue(_minimumHP);

            // A unit missing from the party fails the objective the same way low HP does. With a
            // minimum of 10, HP 9 fails and HP 10 passes.
            if (_playerParty.TryGetUnit(_escortSheet, out CharacterInstance unit) == false || (unit.HP < minimumHP))
            {
                status = EObjectiveStatus.Failed;
                return true;
            }

            // Success depends entirely on the main objective's status taken from the objectives
            // context. Until then, the objective stays ongoing.
            if (_objectives.Object.MainStatus == EObjectiveStatus.Completed)
            {
                status = EObjectiveStatus.Completed;
                return true;
            }

            status = EObjectiveStatus.OnGoing;
            return true;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            formattedText = default;

            if (objective.ObjectiveType != _rumiHpObjective)
                return false;

            int minimumHP = objective.GetValue(_minimumHP);

            MinimumVar.Value = minimumHP;
            _localizedDescription[_minimumDescription.SmartKey] = MinimumVar;
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }
    }
}
