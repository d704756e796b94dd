/*
 * Lets a flow post-processor, assigned in the inspector or through the property, take a place in
 * the attack post-process list. The attack itself is not passed on to it.
 */
using Rentetor.Tools.FSM;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "FlowAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/FlowAttackPostProcessor")]
    internal class FlowAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private FlowPostProcessor _flowPostprocessor;
        internal FlowPostProcessor FlowPostprocessor { get => _flowPostprocessor; set => _flowPostprocessor = value; }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // With no flow post-processor assigned, the step is skipped.
            if (_flowPostprocessor == null)
            {
                postProcess = null;
                return false;
            }
            return _flowPostprocessor.GetPostProcess(out postProcess);
        }
    }
}
