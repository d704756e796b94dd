/*
 * Formats a prop's current and maximum health into a smart-format text and flags whether the prop
 * has a Destructible module at all.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropHealthTextView : PropUiElement
    {
        const string HasHpId = "HasHP";
        const string HpId = "HP";
        const string HpMaxId = "HPMax";
        
        /// <summary>
        /// HasHP selects a branch. A prop at 7 of 10 HP shows 7, and a prop without a Destructible
        /// shows the infinity sign.
        /// </summary>
        [SerializeField] string _format = "{HasHP:{HP}|∞}";
        [SerializeField] BoolTarget _hasHpTarget;
        [SerializeField] TextMeshProUGUI _text;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            Destructible destructible = null;
            bool success = instance != null && instance.TryGetModule(out destructible);
            _hasHpTarget.SafeSetValue(success);
            
            // Without a Destructible both values are 0. All three keys are still added, so a
            // format that names HP or HPMax finds them.
            int currentHp = success ? destructible.CurrentHP : 0;
            int maxHp = success ? destructible.MaxHP : 0;
            
            using (PoolableDictionary<string, object> poolable = PoolableDictionary<string, object>.Pool())
            {
                poolable.Dictionary.Add(HasHpId, success);
                poolable.Dictionary.Add(HpId, currentHp);
                poolable.Dictionary.Add(HpMaxId, maxHp);

                _text.SafeSetText(_format.LFormatSmart(poolable.Dictionary));
            }
        }
    }
}
