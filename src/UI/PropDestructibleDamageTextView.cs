/*
 * Shows the damage a prop would deal as a bool flag, an integer target and a smart-format text.
 * GetDamage takes the value of the configured characteristic from the Destructible's weapon when
 * that weapon exists. Otherwise it falls back to an ElectricMine that is the player's on the
 * current tactic map. Any other prop gives 0.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropDestructibleDamageTextView : PropUiElement
    {
        /// <summary>
        /// Key under which the damage is passed to the format string, matching the {Damage}
        /// placeholder of the default format.
        /// </summary>
        const string CoverId = "Damage";

        [SerializeField] Characteristic _damage;
        [SerializeField] string _format = "{Damage}";
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] BoolTarget _hasDamageTarget;
        [SerializeField] IntTarget _value;
        [SerializeField] TextMeshProUGUI _text;
        
        //----------------------------------------------------------------------------------------------------
        
        protected override void SetUp(Prop instance)
        {
            int damage = GetDamage(instance);
            
            _hasDamageTarget.SafeSetValue(damage > 0);
            _value.SafeSetValue(damage);

            using (PoolableDictionary<string, int> poolable = PoolableDictionary<string, int>.Pool())
            {
                poolable.Dictionary.Add(CoverId, damage);
                _text.SafeSetText(_format.LFormatSmart(poolable.Dictionary));
            }
        }
        
        //----------------------------------------------------------------------------------------------------

        int GetDamage(Prop instance)
        {
            int damage = 0;
            if (instance == null)
            {
                return damage;
            }
            // A Destructible without a weapon does not end the search; the else branch then tries
            // the ElectricMine module.
            if (instance.TryGetModule(out Destructible destructible) && destructible.Weapon.IsNotNull())
            {
                damage = destructible.Weapon.GetValue(_damage);
            }
            else if (instance.TryGetModule(out ElectricMine mine) && mine.IsPlayerMine(_flow.TacticMap))
            {
                damage = mine.GetValue(_damage);
            }

            return damage;
        }
    }
}
