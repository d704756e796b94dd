/*
 * Shows a bool UI target while the hovered node held in a NodeReference is covered by the current
 * prop's active Cover module. When registered, the view subscribes to changes of that reference.
 * Both those changes and SetUp rerun the same check against Current.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsCoveredNodeHoveredPropView : PropUiElement
    {
        [SerializeField] NodeReference _hoveredNode;
        [SerializeField] BoolTarget _target;
        Action _onUpdateCallback;
        
        /// <summary>
        /// Created once and reused, so every Register call, whether turning on or off, receives the
        /// same delegate instance.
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
            _target.SafeSetValueIfChange(prop != null && prop.Active && HasValidCoverSource(prop));
        }

        bool HasValidCoverSource(Prop instance)
        {
            if (instance.TryGetModule(out Cover cover) && cover.Active && IsHovered(cover)) return true;
            
            return false;
        }
        
        bool IsHovered(Cover cover)
        {
            // An unassigned reference, or a reference with no hovered node, means nothing is
            // covered.
            if (!_hoveredNode || _hoveredNode.Object == null)
            {
                return false;
            }

            return cover.IsCovered(_hoveredNode.Object);
        }
    }
}
