/*
 * Sets two flags for the selected boss: whether it has the configured desynchronization ability,
 * and whether it is desynchronized right now. With no boss, both flags are set to false. Both
 * values go through SafeSetValueIfChange on the inspector targets.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class BossDesynchronizationView : BossInstanceUiElement
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private BoolTarget _hasDesynchronization = null;
        [SerializeField] private BoolTarget _isDesynchronized     = null;
        [SerializeField] private Ability _desynchronization       = null;

        #endregion

        // ==============================================================================================================
        protected override void SetUp(BossInstance instance)
        {
            if (instance.IsNull())
            {
                _hasDesynchronization.SafeSetValueIfChange(false);
                _isDesynchronized.SafeSetValueIfChange(false);
            }
            else
            {
                // The two flags are independent, so a boss can have the ability while not being
                // desynchronized at this moment.
                _hasDesynchronization.SafeSetValueIfChange(instance.HasAbility(_desynchronization));
                _isDesynchronized.SafeSetValueIfChange(instance.IsDesync());
            }
        }
    }
}
