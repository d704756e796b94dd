/*
 * Advances every quicksand prop for the new party turn. The quicksand props that return a routine
 * have their routines started together. The post-process waits until all of them finish, then
 * removes deactivated props.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
	[CreateAssetMenu(fileName = "QuicksandFlowPostProcessor",
		menuName = "ValleLia/TacticMap/FlowPostProcess/QuicksandFlowPostProcessor")]
	internal class QuicksandFlowPostProcessor : FlowPostProcessor {
		[SerializeField] TacticMapFlowManager _flow;

		protected override bool PostProcess(out IEnumerator postProcess) {
			using (PoolableList<Quicksand> swaps = _flow.TacticMap.PoolPropModules<Quicksand>()) {
				// Not disposed here: ownership passes to the coroutine, which frees it, or it is
				// freed at once when empty.
				PoolableList<IEnumerator> routines = PoolableList<IEnumerator>.Pool();
				foreach (Quicksand swap in swaps.List) {
					if (swap.NewPartyTurn(_flow.TacticMap, out IEnumerator routine)) {
						routines.List.Add(routine);
					}
				}

				bool processing = !routines.List.IsNullOrEmpty();
				if (processing) {
					postProcess = PostProcess(routines);
				} else {
					postProcess = null;
					routines.Free();
				}

				return processing;
			}
		}

		IEnumerator PostProcess(PoolableList<IEnumerator> routines) {
			PoolableList<WaitForRentetorCoroutine> waitForRoutines = PoolableList<WaitForRentetorCoroutine>.Pool();
			// Starts every routine before waiting on any, so the quicksands animate at the same
			// time, not one after another.
			foreach (IEnumerator routine in routines.List) {
				WaitForRentetorCoroutine wait = routine.StartCoroutine();
				waitForRoutines.List.Add(wait);
			}

			foreach (WaitForRentetorCoroutine wait in waitForRoutines.List) {
				yield return wait;
			}

			waitForRoutines.Free();
			routines.Free();
			// Cleanup runs only after every routine has finished, so props deactivated during the
			// routines are removed in one pass.
			_flow.TacticMap.CleanDeactivatedProps();
		}
	}
}
