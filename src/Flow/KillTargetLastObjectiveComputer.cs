/*
 * Handles the kill-target-last objective, where one designated last target must die only after the
 * rest of the enemy party. While that target lives, it marks the target's node with a feedback
 * message. If the target dies while enemy instances remain, the objective fails; otherwise it
 * completes once the main objective status is already Completed.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class KillTargetLastObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private CharacterParty _enemyParty = default;
        [SerializeField] private MissionObjectiveType _killTargetLast = default;
        [SerializeField] private LocalizedStringHandler _localizedFeedback = default;
        [SerializeField] private LocalizedStringHandler _localizedDescription = default;

        public override bool TryFillFeedbacks(MissionObjective objective, Dictionary<Node, string> feedbacks)
        {
            if (!ReferenceEquals(objective.ObjectiveType, _killTargetLast) || _flow.TacticMap.LastTarget == null || !_flow.TacticMap.LastTarget.Alive)
            {
                return false;
            }

            string msg = _localizedFeedback.GetLocalizedString();
            // The entry is keyed by the target's current node, replacing any message already
            // stored for that node.
            feedbacks[_flow.TacticMap.LastTarget.CurrentNode] = msg;
            return true;
        }

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (!ReferenceEquals(objective.ObjectiveType, _killTargetLast) || _flow.TacticMap.LastTarget == null)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            // Example: the last target dies while two enemy instances remain, so the objective
            // fails; if it dies as the final enemy, the count is 0 and the next branch decides.
            if (!_flow.TacticMap.LastTarget.Alive && _enemyParty.Instances.Count > 0)
            {
                status = EObjectiveStatus.Failed;
            }
            else if (_flow.Objectives.MainStatus == EObjectiveStatus.Completed)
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
            if (!ReferenceEquals(objective.ObjectiveType, _killTargetLast))
            {
                formattedText = null;
                return false;
            }

            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }
    }
}
