/*
 * Marks the selected special action as used for the user in the tracked unit data. This is skipped
 * when the user has the optimized algorithm ability and paid a positive cost.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [UnityEngine.CreateAssetMenu(fileName = "ResetCostSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/ResetCostSaPostProcessor")]
    internal class ResetCostSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private Ability _optimizedAlgorithm;
        [UnityEngine.SerializeField] private UnitsTrackedData _trackedData;

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            // A user without the ability always goes on; one with it goes on only at a cost of 0
            // or less.
            if (context.user.HasAbility(_optimizedAlgorithm) && context.cost > 0)
            {
                postProcess = null;
                return false;
            }
            
            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(SAContext context)
        {
            // The marking happens on the routine's first step, which then ends at once.
            _trackedData.Use(context.user, context.selectedSpecialAction);
            yield break;
        }
    }
}
