/*
 * Lets objects subscribe a callback that fires when this flow step runs. Listen with toggle set to
 * true adds the callback and records the listener; with toggle false it removes both. The returned
 * routine invokes every subscribed callback synchronously and then ends.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "AiOrderComputerFlowProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/AiOrderComputerFlowProcessor")]
    public class AiOrderComputerFlowProcessor : FlowPostProcessor {
        private System.Action _onPartyReorder;
        private List<Object> _listeners;

        /// <summary>
        /// The list is created lazily on first access, so an asset whose list field is null still
        /// works.
        /// </summary>
        private List<Object> Listeners => _listeners ??= new List<Object>();

        public void Listen(Object listener, System.Action callback, bool toggle) {
            if (toggle) {
                _onPartyReorder += callback;
                Listeners.Add(listener);
                return;
            }

            // Removing a callback that was never added leaves the delegate unchanged.
            Listeners.Remove(listener);
            _onPartyReorder -= callback;
        }

        protected override bool PostProcess(out IEnumerator postProcess) {
            postProcess = SortParty();
            return true;
        }

        private void SortPartyEnemyParty() {
            _onPartyReorder?.Invoke();
        }
        
        private IEnumerator SortParty() {
            SortPartyEnemyParty();
            yield break;
        }
    }
}
