/*
 * Moves the camera to the first unit of the player party. When _blockFlow is false, the focus
 * routine is started on its own and false is returned, so the flow does not wait. Otherwise the
 * routine is returned for the flow to run.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools.FSM;
using Values;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    class CameraFocusFirstUnitFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private BoolValueRef _blockFlow = new BoolValueRef(true);
        [SerializeField] private CharacterParty _playerParty;

        protected override bool PostProcess(out IEnumerator postProcess) {
            postProcess =  TacticMapGraphExtensions.FocusUnit(_flow,  _playerParty.Instances.SafeGet(0));
            if (!_blockFlow) {
                CoroutineHelper.Start(postProcess);
            }
            return _blockFlow;
        }
    }
}
