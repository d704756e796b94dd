/*
 * Sets a bar to the shown prop's destructible health on a range from 0 to MaxHP. For example, 4 of
 * 10 HP fills the bar to 4.
 */
using Assets.Tools.GUI.Bar;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class DestructibleLifeView : PropUiElement
    {
        [SerializeField] private UIBar _ratioBar;

        protected override void SetUp(Prop instance)
        {
            // Without an active destructible, the bar keeps its last values.
            if (instance == null || !instance.Active || !instance.TryGetModule(out Destructible destructible) || !destructible.Active)
            { return; }

            _ratioBar.Min = 0;
            _ratioBar.Max = destructible.MaxHP;
            _ratioBar.Value = destructible.CurrentHP;
        }
    }
}
