/*
 * Base for special-action previews that draw on the map only when the selected action, the target
 * and the context pass a chain of checks. Subclasses supply the drawing and may add one more
 * condition.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.SpecialActions;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public abstract class SpecialActionPreview : SubGraphPainter
    {
        [SerializeField]
        private bool _validForAll;

        [SerializeField]
        private List<SpecialActionProxy> _validActions;
        protected abstract void OnDrawSpecialAction(SAContext context, Node target, List<Node> validTargets);

        internal void DrawSpecialAction(SAContext context, Node target, List<Node> validTargets)
        {
            // Clearing comes first, so a failed check still removes the previous preview.
            Clear();

            // The membership test looks up the context's target node, not the target argument;
            // ExtraCheck runs last.
            if (target is null || ValidAction(context) is false || validTargets.Contains(context.targetNode) is false || ExtraCheck(context, target, validTargets) is false)
            {
                return;
            }

            OnDrawSpecialAction(context, target, validTargets);
        }


        protected override bool NeedsRedraw(Node target)
        {
            return true;
        }

        protected virtual bool ExtraCheck(SAContext context, Node target, List<Node> validTargets)
        {
            return true;
        }

        private bool ValidAction(SAContext context)
        {
            // When _validForAll is set, the list is not consulted.
            return _validForAll || _validActions.Contains(context.selectedSpecialAction);
        }
    }
}
