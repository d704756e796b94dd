/*
 * Sets a bool UI target to whether the shown prop exists, is active and has an ExplorerCristal
 * module that is itself active. Any failing check, including a null prop, yields false.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class HasCristalExplorerView : PropUiElement
    {
        [SerializeField] BoolTarget _target;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            bool toggle = instance != null && instance.Active && instance.TryGetModule(out ExplorerCristal cristal) && cristal.Active;
            _target.SafeSetValue(toggle);
        }
    }
}
