/*
 * Turns a held motivation status into adrenaline after a special action. The user must carry the
 * status, and the routine shows a feedback before granting the gain.
 */
using Rentetor.ValleLia.TacticMap.Adrenaline;
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [UnityEngine.CreateAssetMenu(fileName = "MotivationSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/MotivationSaPostProcessor")]
    internal class MotivationSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private string _feedback = "Motivation";
        [UnityEngine.SerializeField] private Status _motivation;
        [UnityEngine.SerializeField] private ApplyAdrenaline _applyAdrenaline;

        protected override bool PostProcess(SAContext context, out System.Collections.IEnumerator postProcess)
        {
            // This returns false with a null routine when the status is absent, so users without
            // motivation are skipped.
            if(!context.user.HasStatus(_motivation))
            {
                postProcess = null;
                return false;
            }

            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(SAContext context)
        {
            // The feedback is awaited first, so it plays before the status is consumed.
            yield return CharacterFeedback.FeedbackStatus(_feedback, context.user, _motivation);
            // The status is consumed, and the adrenaline gained equals the action's cost; for
            // example, a cost of 2 gives 2.
            context.user.AddStatus(_motivation, false);
            yield return _applyAdrenaline.AddAdrenalineFeedback(context.user, context.cost, context.ability);
        }
    }
}
