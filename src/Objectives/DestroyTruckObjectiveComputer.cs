/*
 * Evaluates, formats and locates the boss for one configured objective type on the tactic map. For
 * any other type it answers false or falls back to the base class, so several computers can share
 * the same objectives. Status is read from the boss through the flow manager's tactic map. A dead
 * boss completes the objective, and a boss standing on any final exit node fails it. Otherwise the
 * objective stays ongoing.
 */
using Rentetor.Tools.Localization;
using Rentetor.ValleLia.Missions;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Flow;

using static Rentetor.Tools.Localization.LocalizationExtensions;
using Rentetor.ValleLia.TacticMap.Attack;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    [CreateAssetMenu(fileName = "DestroyTruckObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/DestroyTruckObjectiveComputer")]
    internal class DestroyTruckObjectiveComputer : MissionObjectiveComputer
    {
        [SerializeField] private TacticMapFlowManager _flow = null;
        [SerializeField] private MissionObjectiveType _objectiveType = null;
        [SerializeField] private LocalizedStringHandler _localizedDescription = null;

        /// <summary>
        /// Returning false means this computer does not handle the objective, and the OnGoing
        /// status written in that case is only a placeholder.
        /// </summary>
        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status)
        {
            if (objective.ObjectiveType != _objectiveType)
            {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            status = EObjectiveStatus.OnGoing;
            // Death is checked first, so a dead boss standing on a final exit still counts as
            // completed.
            if (!_flow.TacticMap.Boss.Alive)
            {
                status = EObjectiveStatus.Completed;
            }
            else
            {
                // The node list is disposed by the using declaration when the else block ends. One
                // exit node among several is enough to fail, so the loop stops at the first hit.
                using var bossNodes = _flow.TacticMap.Boss.GetNodes(_flow.TacticMap);
                foreach (var node in bossNodes.List)
                {
                    if (_flow.TacticMap.IsFinalExit(node))
                    {
                        status = EObjectiveStatus.Failed;
                        break;
                    }
                }
            }

            return true;
        }

        public override bool TryGetObjectiveEntity(MissionObjective objective, out SEntity entity)
        {
            if (objective.ObjectiveType != _objectiveType) return base.TryGetObjectiveEntity(objective, out entity);

            // Other objective types are answered by the base implementation, which reports no
            // entity.
            entity = _flow.TacticMap?.Boss;
            // Reports true only when the boss entity is not empty.
            return !entity.isEmpty;
        }

        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string? formattedText)
        {
            if (objective.ObjectiveType != _objectiveType)
            {
                formattedText = null;
                return false;
            }

            // The text is the localized description alone; the formatting context is not read.
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }
    }
}
