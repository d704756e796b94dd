/*
 * Sets a flag when the hovered node is the current unit's node and the unit can be interacted
 * with: it is alive, or the heal manager reports a heal for it. Hover changes call OnUpdate. SetUp
 * does the same, and both read Current rather than the argument.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class IsHoveredCharacterInstanceView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private BoolTarget _target;
        [SerializeField] private HealManager _heal;
        #endregion

        //_methods
        #region Methods
        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _hoveredNode.Register(this, OnUpdateCallback, toggle);
        }

        private System.Action _onUpdateCallback;
        private System.Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;

        protected override void SetUp(CharacterInstance instance)
        {
            OnUpdate();
        }

        private void OnUpdate()
        {
            var unit = Current;
            // Dead units still count when they can be healed.
            bool interactionReady = unit != null
                && (unit.Alive || _heal.TryGetHeal(unit, out _));
            _target.SafeSetValueIfChange(interactionReady && IsHovered(unit));
        }

        private bool IsHovered(CharacterInstance instance)
        {
            // Without a hovered node, no unit is hovered.
            if (!_hoveredNode || _hoveredNode.Object == null)
            {
                return false;
            }
            // The hovered node is compared by reference with the unit's current node.
            return _hoveredNode.Object == instance.CurrentNode;
        }
        #endregion
    }
    // ************************************
}
