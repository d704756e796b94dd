/*
 * Tracks the kill-boss objective: it completes once the tactic map's boss is no longer alive,
 * exposes the boss as the objective's entity, and supplies a fixed description.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "KillBossObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/KillBossObjectiveComputer")]
    internal class KillBossObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private MissionObjectiveType _killBoss = default;
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            TacticMapGraph graph = _flow.TacticMap;
            // Without a boss on the map, the objective is left unevaluated by returning false
            // rather than being marked completed.
            if (!ReferenceEquals(objective.ObjectiveType, _killBoss) || graph.Boss.IsNull())
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            // A dead boss completes the objective; there is no failure state here.
            status = graph.Boss.Alive ? EObjectiveStatus.OnGoing : EObjectiveStatus.Completed;
            return true;
        }

        public override bool TryGetObjectiveEntity(MissionObjective objective, out SEntity entity)
        {
            // Other objective types fall through to the base implementation instead of reporting
            // no entity.
            if (!ReferenceEquals(objective.ObjectiveType, _killBoss))
            {
                return base.TryGetObjectiveEntity(objective, out entity);
            }
            entity = _flow.TacticMap?.Boss;
            // Success is reported only when the boss entity read from the map is not empty.
            return !entity.isEmpty;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText)
        {
            if (!ReferenceEquals(objective.ObjectiveType, _killBoss))
            {
                formattedText = null;
                return false;
            }

            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }
    }
}
