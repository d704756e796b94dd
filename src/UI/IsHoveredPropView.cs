/*
 * Keeps a bool UI target true while the hovered node from a NodeReference is one of the current
 * prop's nodes. Registration also subscribes OnUpdate to that reference, so the flag follows the
 * hover without a new SetUp. SetUp runs the same check.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsHoveredPropView : PropUiElement
    {
        [SerializeField] NodeReference _hoveredNode;
        [SerializeField] BoolTarget _target;
        Action _onUpdateCallback;
        
        /// <summary>
        /// Cached so every Register call, whether turning on or off, gets the same delegate
        /// instance.
        /// </summary>
        Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;

        //----------------------------------------------------------------------------------------------------

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _hoveredNode.Register(this, OnUpdateCallback, toggle);
        }

        protected override void SetUp(Prop instance)
        {
            OnUpdate();
        }

        void OnUpdate()
        {
            Prop prop = Current;
            _target.SafeSetValueIfChange(prop != null && prop.Active && IsHovered(prop));
        }
        
        bool IsHovered(Prop prop)
        {
            // An unassigned reference, or a reference with no node, counts as not hovered.
            if (!_hoveredNode || _hoveredNode.Object == null)
            {
                return false;
            }

            if (prop.Nodes.Contains(_hoveredNode.Object)) return true;
            
            return false;
        }
    }
}
