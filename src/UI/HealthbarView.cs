/*
 * Scales a health bar by moving its right anchor to the ratio of current HP to maximum health;
 * with no unit, the bar is drawn full.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class HealthbarView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private RectTransform _ratioBar;
        [SerializeField] private Characteristic _health;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            if (instance == null)
            {
                _ratioBar.SafeSetAnchorMax(new Vector2(1, 1));
                return;
            }

            // Example: 6 HP out of 8 sets anchorMax to (0.75, 1). The float cast avoids integer
            // division, which would give 0 for any HP below the maximum.
            float ratio = (float)instance.HP / instance.GetCharacterValueIgnoreVehicle(_health);
            _ratioBar.SafeSetAnchorMax(new Vector2(ratio, 1));
        }
        #endregion
    }
    // ************************************
}
