/*
 * Publishes a prop's current and maximum health to two integer targets and flags whether the prop
 * has a Destructible module.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropHealthView : PropUiElement
    {        
        [SerializeField] BoolTarget _hasHpTarget;
        [SerializeField] IntTarget _current;
        [SerializeField] IntTarget _max;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            Destructible destructible = null;
            bool success = instance != null && instance.TryGetModule(out destructible);
            _hasHpTarget.SafeSetValue(success);
            
            // A missing module or a null prop yields 0 for both values, and both targets are still
            // written.
            int currentHp = success ? destructible.CurrentHP : 0;
            int maxHp = success ? destructible.MaxHP : 0;
            
            _current.SafeSetValue(currentHp);
            _max.SafeSetValue(maxHp);
        }
    }
}
