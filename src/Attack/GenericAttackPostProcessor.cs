/*
 * Delegates wholly to a FlowPostProcessor asset: its GetPostProcess decides whether a coroutine
 * runs and supplies it. The attack context is not used.
 */
using Rentetor.Tools.FSM;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "GenericAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/GenericAttackPostProcessor")]
    public class GenericAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private FlowPostProcessor _flowPostProcessor;

        protected override bool PostProcess(AttackContext a, out IEnumerator postProcess)
        {
            return _flowPostProcessor.GetPostProcess(out postProcess);
        }
    }
}
