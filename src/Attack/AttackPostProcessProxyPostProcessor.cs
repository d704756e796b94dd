/*
 * Forwards post-processing to a configured AttackPostProcess asset, always reporting that it has
 * work and returning the enumerator that asset's SafePostProcess produces for the attack.
 */
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "AttackPostProcessProxyPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/AttackPostProcessProxyPostProcessor")]
    internal class AttackPostProcessProxyPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private AttackPostProcess _postProcess;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = _postProcess.SafePostProcess(attack);
            return true;
        }
    }
}
