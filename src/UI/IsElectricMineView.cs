/*
 * Sets a bool UI target to whether the shown prop is active and has an ElectricMine module for
 * which IsPlayerMine returns true. IsPlayerMine is checked against the flow manager's tactic map.
 */
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsElectricMineView : PropUiElement
    {
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] BoolTarget _target;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            bool toggle = instance != null && instance.Active && instance.TryGetModule(out ElectricMine electricMine) && electricMine.IsPlayerMine(_flow.TacticMap);
            _target.SafeSetValue(toggle);
        }
    }
}
