/*
 * Gives each player unit that has the boldness ability a discount on one randomly chosen special
 * action's adrenaline cost. PostProcess(out) pools those units. If there are none, it frees the
 * pool and returns false. Otherwise it hands the pool to a coroutine that owns it. That coroutine
 * starts one Apply per unit in parallel and waits for all of them. Each Apply overrides the cost
 * in the tracked unit data and plays an ability feedback.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "BoldnessFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/BoldnessFlowPostProcessor")]
    class BoldnessFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private int _costReduction = 2;
        /// <summary>
        /// [ACTION] is replaced with the chosen action's display name and [REDUCTION] with the
        /// reduction amount.
        /// </summary>
        [SerializeField] private string _feedback = "[ACTION]: -[REDUCTION] ADR";

        [SerializeField] private Ability _boldness;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private UnitsTrackedData _unitsData;

        protected override bool PostProcess(out IEnumerator postProcess) {
            var bold = _playerParty.PoolUnitsWithAbility(_boldness, out var boldUnits);

            if (boldUnits.Count == 0) {
                postProcess = null;
                bold.Free();
                return false;
            }

            postProcess = PostProcess(bold);
            return true;
        }

        private IEnumerator PostProcess(PoolableList<CharacterInstance> pBoldUnits) {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines)) {
                foreach (var x in pBoldUnits.List) {
                    CoroutineHelper.StartAndAddRoutine(Apply(x), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
                // The pooled unit list is freed only after every Apply routine has finished.
                pBoldUnits.Free();
            }
        }

        private IEnumerator Apply(CharacterInstance unit) {
            using (unit.PoolSpecialActions(true, out var specials)) {
                var special = specials.Random();

                // A unit with no special actions gets no override and no feedback.
                if (special.IsNull()) yield break;
                
                var cost = special.AdrenalineCost(unit, _unitsData);
                // The cost is clamped at zero. With the default reduction of 2, a cost of 3
                // becomes 1, and a cost of 1 becomes 0 rather than -1.
                cost = Mathf.Max(0, cost - _costReduction);

                _unitsData.OverrideSpecialActionCost(unit, special, cost);

                var feedback = _feedback
                    .Replace("[ACTION]", special.DisplayName)
                    .Replace("[REDUCTION]", _costReduction.ToCulture());
                yield return CharacterFeedback.FeedbackAbility(
                    feedback, unit, _boldness);
            }
        }
    }
}
