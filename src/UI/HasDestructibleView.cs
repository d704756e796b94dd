/*
 * Sets a bool UI target to whether the shown prop is active and has an active Destructible module.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class HasDestructibleView : PropUiElement
    {
        /// <summary>
        /// When true, which is the default, a destructible with a CharacterInstance counts as
        /// absent and the flag is false. When false, the character is not checked.
        /// </summary>
        [SerializeField] bool _ignoreWithCharacter = true;
        [SerializeField] BoolTarget _target;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            bool toggle = instance != null && instance.Active && instance.TryGetModule(out Destructible destructible) && destructible.Active && (!_ignoreWithCharacter || destructible.CharacterInstance == null);
            _target.SafeSetValue(toggle);
        }
    }
}
