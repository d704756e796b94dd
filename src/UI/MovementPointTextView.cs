/*
 * Writes a unit's movement points into a text through a format with an {MP} placeholder and flags
 * whether any points remain. A null unit clears the text and leaves the flag as it was.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class MovementPointTextView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private BoolTarget _positiveValue;
        [SerializeField] private string _format = "{MP}";
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            if (instance == null)
            {
                _text.text = null;
                return;
            }

            using (var dic = Rentetor.Tools.PoolableDictionary<string, int>.Pool())
            {
                // The key MP must match the placeholder in _format; the pooled dictionary is
                // released when the block ends.
                dic.Dictionary.Add("MP", instance.MovementPoints);

                _text.text = _format.LFormatSmart(dic.Dictionary);
            }
            // Example: 0 movement points sets the flag false and 2 sets it true.
            _positiveValue.SafeSetValueIfChange(instance.MovementPoints > 0);
        }
        #endregion
    }
    // ************************************
}
