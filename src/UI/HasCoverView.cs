/*
 * Turns a bool UI target on when the shown prop is present, active and carries an active Cover
 * module, and off otherwise.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class HasCoverView : PropUiElement
    {
        [SerializeField] BoolTarget _target;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            bool toggle = instance != null && instance.Active && HasValidCoverSource(instance);
            _target.SafeSetValue(toggle);
        }

        //----------------------------------------------------------------------------------------------------

        bool HasValidCoverSource(Prop instance)
        {
            // The module must be present and its own Active flag must be set. A prop whose Cover
            // is disabled counts as having no cover.
            if (instance.TryGetModule(out Cover cover) && cover.Active) return true;
            
            return false;
        }
    }
}
