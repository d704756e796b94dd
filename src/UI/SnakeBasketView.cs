/*
 * Shows the remaining-turns count on a prop that has a snake basket module while its snake is out,
 * and hides it otherwise.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SnakeBasketView : PropUiElement
    {
        [SerializeField]
        private BoolTarget _showTextTarget;
        [SerializeField]
        private TextMeshProUGUI _text;
        protected override void SetUp(Prop instance)
        {
            // Any failed check, such as no tile or no basket module, goes to the hide branch and
            // leaves the old text in place.
            if (instance is not null && instance.Tile != null && instance.TryGetModule<SnakeBasket>(out var snakeBasket) && snakeBasket.SnakeIsOut)
            {
                _showTextTarget.SafeSetValue(true);
                _text.SafeSetText(snakeBasket.RemainingTurnsOut.ToCulture());
            }

            else
            {
                _showTextTarget.SafeSetValue(false);
            }
        }
    }
}
