/*
 * Shows the boss's health as a bar by moving the bar's right anchor to the health fraction. With
 * no boss, the anchor is set to 1 and the bar is full.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class BossHealthBarView : BossInstanceUiElement
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private RectTransform _ratioBar = null;

        #endregion

        // ==============================================================================================================
        protected override void SetUp(BossInstance instance)
        {
            if (instance == null)
            {
                _ratioBar.anchorMax = new Vector2(1, 1);
                return;
            }

            // The cast to float comes before the division, so 30 out of 120 gives 0.25 instead of
            // integer 0.
            var currentHp = (float)instance.HealthPoints / instance.MaxHealthPoints;
            _ratioBar.anchorMax = new Vector2(currentHp, 1);
        }
    }
}
