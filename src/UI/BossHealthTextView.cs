/*
 * Writes the boss's health as text by filling a format string with the named values HP and HPMax
 * through LFormatSmart. With no boss, the text is set to null.
 */
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class BossHealthTextView : BossInstanceUiElement
    {
        // ==============================================================================================================
        #region Constants

        private const string HpId    = "HP";
        private const string HpMaxId = "HPMax";

        #endregion

        // ==============================================================================================================
        #region Inspector

        [SerializeField] private TextMeshProUGUI _text  = null;
        [SerializeField] private string          _format = "{HP}/{HPMax}";

        #endregion

        // ==============================================================================================================
        protected override void SetUp(BossInstance instance)
        {
            if (instance == null)
            {
                _text.SafeSetText(null);
            }
            else
            {
                // The using declaration returns the pooled dictionary when the else block ends,
                // which is after the text has been built and set.
                using var values = PoolableDictionary<string, int>.Pool();
                // These keys must match the placeholder names in _format. With the default format,
                // 40 and 100 produce 40/100.
                values.Dictionary.Add(HpId, instance.HealthPoints);
                values.Dictionary.Add(HpMaxId, instance.MaxHealthPoints);

                var text = _format.LFormatSmart(values.Dictionary);
                _text.SafeSetText(text);
            }
        }
    }
}
