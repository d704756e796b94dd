/*
 * Base contract for asset-based objective computers. Each implementation claims the objective
 * types it handles and answers false for the others, which lets a caller try computers in turn.
 * Only formatting and evaluation must be implemented. Details, per-node feedbacks and the
 * objective entity default to not handled.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.GUI;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    public abstract class MissionObjectiveComputer : RentetorScriptableObject
    {
        public abstract bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string? formattedText);
        protected abstract bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status);

        /// <summary>
        /// Public entry point that forwards to the protected evaluation, so subclasses override
        /// TryEvaluate while callers use this method.
        /// </summary>
        public bool TryEvaluateObjective(MissionObjective objective, out EObjectiveStatus status) => TryEvaluate(objective, out status);
        public virtual bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string? details)
        {
            details = null;
            return false;
        }

        /// <summary>
        /// By default nothing is added to the node-to-text feedback map and false is returned.
        /// </summary>
        public virtual bool TryFillFeedbacks(MissionObjective objective, Dictionary<Node, string> feedbacks) => false;

        public virtual bool TryGetObjectiveEntity(MissionObjective objective, out SEntity entity)
        {
            entity = default;
            return false;
        }
    }
}
