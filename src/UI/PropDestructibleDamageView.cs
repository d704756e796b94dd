/*
 * Publishes the damage a prop would deal as an integer target, plus a flag that is true only for a
 * positive value. The damage comes from the Destructible's weapon when it has one. Otherwise it
 * comes from an ElectricMine for which IsPlayerMine is true on the flow's tactic map, and
 * otherwise it is 0. A null prop also gives 0.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropDestructibleDamageView : PropUiElement
    {
        [SerializeField] Characteristic _damage;
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] BoolTarget _hasDamageTarget;
        [SerializeField] IntTarget _value;
        
        //----------------------------------------------------------------------------------------------------
        
        protected override void SetUp(Prop instance)
        {
            int damage = GetDamage(instance);
            
            _hasDamageTarget.SafeSetValue(damage > 0);
            _value.SafeSetValue(damage);
        }
        
        //----------------------------------------------------------------------------------------------------

        int GetDamage(Prop instance)
        {
            int damage = 0;
            if (instance == null)
            {
                return damage;
            }
            // The Destructible branch is tried first, so a prop with a weaponed Destructible and a
            // mine reports the weapon value, not the mine's.
            if (instance.TryGetModule<Destructible>(out var destructible) && destructible.Weapon.IsNotNull())
            {
                damage = destructible.Weapon.GetValue(_damage);
            }
            else if (instance.TryGetModule<ElectricMine>(out var mine) && mine.IsPlayerMine(_flow.TacticMap))
            {
                damage = mine.GetValue(_damage);
            }

            return damage;
        }
    }
}
