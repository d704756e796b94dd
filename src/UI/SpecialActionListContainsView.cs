/*
 * Sets a bool target to whether the context's special action is in a given proxy list; a missing
 * context or action gives false.
 */
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionListContainsView : SpecialActionUiElement
    {
        [SerializeField]
        private SpecialActionProxyList _list;
        [SerializeField]
        private BoolTarget _contains;

        protected override void SetUp(SpecialActionUiContext context)
        {
            var sa = context?.SA.Safe();
            if (sa == null)
            {
                _contains.SafeSetValue(false);
                return;
            }
            _contains.SafeSetValue(_list.Contains(sa));
        }
    }
}
