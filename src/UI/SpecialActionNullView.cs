using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionNullView : SpecialActionUiElement
    {
        [SerializeField]
        private BoolTarget _isNullTarget;
        /// <summary>
        /// True when there is no context or the context holds no action.
        /// </summary>
        protected override void SetUp(SpecialActionUiContext context)
        {
            var isNull = context?.SA == null;
            _isNullTarget.SafeSetValue(isNull);
        }
    }
}
