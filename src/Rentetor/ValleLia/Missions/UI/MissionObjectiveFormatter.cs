using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.ValleLia.Missions.UI
{
    /// <summary>
    /// Turns an objective into its text through the objective evaluator, with the player party's
    /// units, the current turn (1 before the mission starts) and the turns left of a turn-limited
    /// objective (its turns count from the current turn on, the current one included). The seed is
    /// the battle's, so a text that picks a unit at random keeps the same one.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionObjectiveFormatter", menuName = "ValleLia/Missions/MissionObjectiveFormatter")]
    public class MissionObjectiveFormatter : RentetorScriptableObject
    {
        [SerializeField] private MissionObjectiveEvaluator _evaluator;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Characteristic _turnsCount;

        /// <summary>
        /// The objective's text; its asset name when no computer formats it.
        /// </summary>
        public string Format(MissionObjective objective)
        {
            string text = null;
            return WithContext(objective, context => _evaluator.TryFormat(objective, context, out text)) ? text : objective.name;
        }

        /// <summary>
        /// The objective's details (its progress, the turns left...), when its computer gives them.
        /// </summary>
        public bool TryFormatDetails(MissionObjective objective, out string details)
        {
            string text = null;
            var formatted = WithContext(objective, context => _evaluator.TryFormatDetails(objective, context, out text));
            details = text;
            return formatted;
        }

        private bool WithContext(MissionObjective objective, System.Func<ObjectivesFormattingContext, bool> format)
        {
            using (PoolableList<CharacterSheet>.Pool(out List<CharacterSheet> players))
            {
                foreach (var config in _playerParty.GetValue)
                {
                    if (config != null && config.character != null)
                    {
                        players.Add(config.character);
                    }
                }

                using (var context = ObjectivesFormattingContext.Pool(players))
                {
                    context.CurrentTurn = _flow.HasStarted ? _flow.Turns : 1;
                    context.RemainingTurns = Mathf.Max(0, objective.GetValue(_turnsCount) - context.CurrentTurn + 1);
                    context.RandomSeed = _flow.TacticMap != null ? _flow.TacticMap.EnemiesSpawnSeed : 0;
                    return format(context);
                }
            }
        }
    }
}
