/*
 * At mission end, hands the work to the gunbot attack post-processor's TryDeactivateGunbot. That
 * call supplies the routine and also decides whether the flow should wait on it.
 */
using System.Collections;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "GunbotMissionEndFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/GunbotMissionEndFlowPostProcessor")]
    class GunbotMissionEndFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private GunbotDestroyedAttackPostProcessor _gunbotAttackPostProcessor;
        
        protected override bool PostProcess(out IEnumerator postProcess) {
            return _gunbotAttackPostProcessor.TryDeactivateGunbot(out postProcess);
        }
    }
}
