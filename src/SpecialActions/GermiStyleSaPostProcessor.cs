/*
 * Gives the Germi Style status, after a status feedback, to a user who has the Germi Style ability
 * and doesn't already carry that status.
 */
using Rentetor.ValleLia.Abilities;
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [UnityEngine.CreateAssetMenu(fileName = "GermiStyleSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/GermiStyleSaPostProcessor")]
    internal class GermiStyleSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private string _feedback = "Germi Style";
        [UnityEngine.SerializeField] private Ability _germiStyle;
        [UnityEngine.SerializeField] private Status _germiStyleStatus;

        protected override bool PostProcess(SAContext context, out System.Collections.IEnumerator postProcess)
        {
            // The status check stops this from running again while the user still carries the
            // status.
            if (!context.user.HasAbility(_germiStyle) || context.user.HasStatus(_germiStyleStatus))
            {
                postProcess = null;
                return false;
            }

            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(SAContext context)
        {
            yield return CharacterFeedback.FeedbackStatus(_feedback, context.user, _germiStyleStatus);
            // The status change happens only after the feedback finishes.
            context.user.AddStatus(_germiStyleStatus, true);
        }
    }
}
