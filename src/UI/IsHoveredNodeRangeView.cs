/*
 * Drives a boolean target that is true while the hovered node lies inside the current node range.
 * It recomputes on setup and whenever the hovered-node reference notifies, and it adds that
 * listener next to the base view's own registrations.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsHoveredNodeRangeView : NodeRangeUIView
    {
        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private BoolTarget _target;
        
        /// <summary>
        /// The delegate is created once and cached, so register and unregister pass the same
        /// instance and the toggle-off call removes the listener added earlier.
        /// </summary>
        private Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;
        private Action _onUpdateCallback;

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _hoveredNode.Register(this, OnUpdateCallback, toggle);
        }

        protected override void SetUp(NodeRange instance)
        {
            OnUpdate();
        }

        private void OnUpdate()
        {
            var current = Current;
            // An unset current range counts as not hovered.
            _target.SafeSetValue(current != null && IsHovered(current));
        }

        private bool IsHovered(NodeRange range)
        {
            // A missing reference or an empty hovered node also counts as not hovered.
            if (!_hoveredNode || _hoveredNode.Object == null) return false;
            else return range.Contains(_hoveredNode.Object);
        }
    }
}
