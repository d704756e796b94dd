/*
 * Writes a prop's cover damage reduction into a localized smart-format string and flags whether
 * the reduction is positive.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropCoverDamageReductionTextView : PropUiElement
    {
        const string CoverId = "Cover";

        /// <summary>
        /// The format reads the value under the key Cover. With this default, a reduction of 25
        /// renders as 25.
        /// </summary>
        [SerializeField] string _format = "{Cover}";
        [SerializeField] BoolTarget _hasCoverTarget;
        [SerializeField] TextMeshProUGUI _text;

        //----------------------------------------------------------------------------------------------------
        
        protected override void SetUp(Prop instance)
        {
            Cover cover = null;
            bool success = instance != null && instance.TryGetModule(out cover);
            // Without a Cover module the value is 0. The text is still written, showing 0, while
            // the flag is false.
            int damageReduction = success ? cover.DamageReduction : 0;
            
            _hasCoverTarget.SafeSetValue(success && damageReduction > 0);

            using (PoolableDictionary<string, int> poolable = PoolableDictionary<string, int>.Pool())
            {
                poolable.Dictionary.Add(CoverId, damageReduction);
                _text.SafeSetText(_format.LFormatSmart(poolable.Dictionary));
            }
        }
    }
}
