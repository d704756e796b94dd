/*
 * Shows how much a unit's adrenaline would change under the current preview. The gain is the
 * preview total minus the current value, and the gain display is flagged on only when that
 * difference is non-zero. A null or dead unit turns the flag off and sets the number to 0.
 */
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class AdrenalineGainView : CharacterInstanceUiElement
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private ApplyAdrenaline _applyAdrenaline = null;
        [SerializeField] private IntTarget       _adrenalineTarget = null;
        [SerializeField] private BoolTarget      _showGain = null;

        #endregion

        // ==============================================================================================================
        protected override void SetUp(CharacterInstance unit)
        {
            if (unit.IsNull() || !unit.Alive)
            {
                _showGain.SafeSetValueIfChange(false);
                _adrenalineTarget.SafeSetValueIfChange(0);
                return;
            }

            var currentAdrenaline = unit.Adrenaline;
            // Holds the difference, not the total: a current value of 3 and a preview of 5 give 2.
            // A preview below the current value gives a negative number, which still counts as a
            // change.
            var previewAdrenaline = _applyAdrenaline.GetAdrenalineWithPreview(unit) - currentAdrenaline;
            var hasAdrenalineChange = previewAdrenaline != 0;

            _showGain.SafeSetValueIfChange(hasAdrenalineChange);
            _adrenalineTarget.SafeSetValueIfChange(previewAdrenaline);
        }
    }
}
