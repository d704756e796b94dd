/*
 * Swaps between two canvas groups depending on whether a boss is set. The main group's fade is
 * passed true when a boss is set, and the null-instance group's fade is passed true when none is.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class NullBossInstanceView : BossInstanceUiElement
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private CanvasFade _mainGroup         = null;
        [SerializeField] private CanvasFade _nullInstanceGroup = null;
        
        #endregion
        
        // ==============================================================================================================
        protected override void SetUp(BossInstance instance)
        {
            // The two flags are always opposite, so exactly one group receives true on each call.
            _mainGroup.SafeFade(instance != null);
            _nullInstanceGroup.SafeFade(instance == null);
        }
    }
}
