/*
 * Sets a boolean target to true while the hovered node is the node the shown prisoner stands on
 * and the prisoner is not yet rescued. It is re-evaluated on every hover change and every SetUp.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsHoveredPrisonerInstanceView : PrisonerInstanceUiElement
    {
        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private BoolTarget _isHover;

        private Action _onUpdateCallback;

        private Action OnUpdateCallback => _onUpdateCallback ?? (_onUpdateCallback = OnUpdate);

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _hoveredNode.Register(this, OnUpdateCallback, toggle);
        }

        /// <summary>
        /// OnUpdate reads Current, so hover callbacks and SetUp share one evaluation.
        /// </summary>
        protected override void SetUp(PrisonerInstance instance)
        {
            OnUpdate();
        }

        private void OnUpdate()
        {
            PrisonerInstance instance = Current;
            bool isHover = instance != null && !instance.Rescued && IsHovered(instance);
            _isHover.SafeSetValue(isHover);
        }

        private bool IsHovered(PrisonerInstance instance)
        {
            Node node = _hoveredNode.SafeGetObject();

            // No hovered node means not hovered, even for a prisoner that has no current node;
            // otherwise null would equal null.
            if (node == null)
            { return false; }

            return node == instance.CurrentNode;
        }
    }
}
