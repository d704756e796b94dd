/*
 * Sets a bool target true only when the context's special action has the configured type; a
 * missing context or action gives false.
 */
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionTypeView : SpecialActionUiElement
    {
        [SerializeField]
        private ESpecialActionType _type;
        [SerializeField]
        private BoolTarget _target;

        protected override void SetUp(SpecialActionUiContext context)
        {
            _target.SafeSetValue(context?.SA?.Type == _type);
        }
    }
}
