/*
 * Hands the user to the flashback attack post processor. It reports success only when Perform
 * returns a routine, and a null result means nothing runs.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [UnityEngine.CreateAssetMenu(fileName = "FlashbackSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/FlashbackSaPostProcessor")]
    internal class FlashbackSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private FlashbackAttackPostProcessor _flashback;

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            postProcess = _flashback.Perform(context.user);
            return postProcess != null;
        }
    }
}
