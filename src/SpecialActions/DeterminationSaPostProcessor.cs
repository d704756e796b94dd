/*
 * Grants one bonus action, after an ability feedback, when a user with the determination ability
 * performs a special action that cost nothing.
 */
using Rentetor.ValleLia.Abilities;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [UnityEngine.CreateAssetMenu(fileName = "DeterminationSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/DeterminationSaPostProcessor")]
    internal class DeterminationSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private string _feedback = "Determination";
        [UnityEngine.SerializeField] private Ability _determination;
        [UnityEngine.SerializeField] private ApplyBonusAction _bonusAction;

        protected override bool PostProcess(SAContext context, out System.Collections.IEnumerator postProcess)
        {
            // This is rejected when the ability is missing or the cost is above zero. A cost of 0
            // passes; a cost of 1 does not.
            if(!context.user.HasAbility(_determination) || context.cost > 0)
            {
                postProcess = null;
                return false;
            }

            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(SAContext context)
        {
            yield return CharacterFeedback.FeedbackAbility(_feedback, context.user, _determination);
            // The feedback is awaited before the bonus action of 1 is added, tagged with the
            // ability.
            yield return _bonusAction.AddBonusAction(context.user, 1, _determination);
        }
    }
}
