/*
 * Pushes the boss's current and maximum health into two int targets. When no boss is set, both are
 * set to 0.
 */
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class BossHealthValueView : BossInstanceUiElement
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private IntTarget _hp    = null;
        [SerializeField] private IntTarget _hpMax = null;

        #endregion

        // ==============================================================================================================
        protected override void SetUp(BossInstance instance)
        {
            if (instance == null)
            {
                _hp.SafeSetValue(0);
                _hpMax.SafeSetValue(0);
            }
            else
            {
                // Current health is clamped to the range 0 to max: -5 out of 100 shows as 0, and
                // 120 out of 100 shows as 100.
                _hp.SafeSetValue(Mathf.Clamp(instance.HealthPoints, 0, instance.MaxHealthPoints));
                _hpMax.SafeSetValue(instance.MaxHealthPoints);
            }
        }
    }
}
