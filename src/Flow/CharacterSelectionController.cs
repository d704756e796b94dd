/*
 * Controller for choosing a character. It works without a selection and redraws the view only when
 * the hovered node changes. It has no click action of its own, so submits fall through to
 * character selection or interaction.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class CharacterSelectionController : BaseTacticMapController
    {
        #region Fields

        private Node LatestTarget { get; set; }

        #endregion
        #region BaseTacticMapController Methods

        protected override bool RequireSelectedInstance => false;

        public override void UpdateController(Node target)
        {
            if (target != LatestTarget)
            {
                _view.Draw(target);
                LatestTarget = target;
            }
        }
        protected override void Activate()
        {
            base.Activate();
            UpdateController(null);
        }

        protected override bool CanClick(Node target)
        {
            return false;
        }

        protected override void PerformAction(Node target)
        {
        }

        #endregion
    }
}
