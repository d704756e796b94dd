/*
 * Runs a configured post-process on each destructible area of effect that the attack touched, one
 * after another. When that collection is null or empty, nothing is scheduled.
 */
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "DestructibleAOEsPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/DestructibleAOEsPostProcessor")]
    internal class DestructibleAOEsPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private AttackPostProcess _destructiblesPostProcess;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            if (attack.DestructibleAOEs.IsNullOrEmpty())
            {
                return false;
            }

            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            foreach (var destructibleAOE in attack.DestructibleAOEs)
            {
                // Each destructible's routine is yielded in turn, so the next one starts only
                // after the previous one finishes.
                yield return _destructiblesPostProcess.PostProcess(destructibleAOE);
            }
        }
    }
}
