/*
 * Applies the chiropractics effect to every unit on the tactic map that has that status.
 * PostProcess(out) gathers those units into a pooled list. If the list is empty, it frees the list
 * at once; otherwise the list passes to Apply, which frees it. Each unit receives the modifier
 * sheet's modifiers. Units that did not already hold those modifiers play a feedback pop-up. All
 * pop-ups start in parallel and are awaited together.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;
using Status = Rentetor.ValleLia.TacticMap.Status;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "ApplyChiropracticsModifiersFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ApplyChiropracticsModifiersFlowPostProcessor")]
    class ApplyChiropracticsModifiersFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private Status _chiropractics;
        [SerializeField] private string _germiStyleFeedback = "+1 MP";
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private ModifiersSheet _modifiers;
        
        protected override bool PostProcess(out IEnumerator postProcess) {
            var chiroUnits = PoolableList<CharacterInstance>.Pool();
            _flow.TacticMap.FillUnitsWithStatus(_chiropractics, chiroUnits.List);
            if (chiroUnits.List.IsNullOrEmpty()) {
                postProcess = null;
                chiroUnits.Free();
                return false;
            }

            postProcess = Apply(chiroUnits);
            return true;
        }

        private IEnumerator Apply(PoolableList<CharacterInstance> units) {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines)) {
                foreach (var unit in units.List) {
                    // This is true only when a modifier sheet is set and the unit does not yet
                    // hold its modifiers. It feeds both the AddModifiers flag and the branch
                    // below.
                    var shouldAddModifier = _modifiers.IsNotNull() && !unit.ContainsModifiers(_modifiers.GetModifiers);
                    
                    if (_modifiers.IsNotNull()) {
                        unit.AddModifiers(_modifiers.GetModifiers, shouldAddModifier);
                    }

                    if (shouldAddModifier) {
                        CoroutineHelper.StartAndAddRoutine(CharacterFeedback.FeedbackStatus(_germiStyleFeedback, unit, _chiropractics), routines);
                    } else {
                        // Units that already hold the modifiers, and all units when no sheet is
                        // set, get the status added with false instead of a pop-up.
                        unit.AddStatus(_chiropractics, false);
                    }
                }
                
                // The list is freed before the wait. Each started feedback routine was already
                // given its unit.
                units.Free();
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
    }
}
