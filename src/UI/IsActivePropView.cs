/*
 * Sets a bool UI target to true only when a prop is shown, the prop is active and its Origin is
 * not marked Deactivated. A null prop gives false.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsActivePropView : PropUiElement
    {
        [SerializeField] BoolTarget _target;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            _target.SafeSetValue(instance != null && instance.Active && !instance.Origin.Deactivated);
        }
    }
}
