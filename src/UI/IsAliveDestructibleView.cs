/*
 * Sets a bool UI target to whether the shown prop is active and has an active Destructible module
 * whose Alive flag is true. A null prop or a missing module gives false.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsAliveDestructibleView : PropUiElement
    {
        [SerializeField] BoolTarget _target;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            bool isAlive = instance != null && instance.Active && instance.TryGetModule(out Destructible destructible) && destructible.Active && destructible.Alive;
            _target.SafeSetValue(isAlive);
        }
    }
}
