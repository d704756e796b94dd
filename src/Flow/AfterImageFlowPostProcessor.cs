/*
 * Removes every living after-image unit from the player party at this flow step, except units that
 * carry the after-glow status. PostProcess(out) first checks that at least one such unit is alive
 * and only then returns the coroutine. The coroutine takes each unit in turn: it focuses the
 * camera on the unit, plays its disappear animation in its current direction, and then kills it
 * immediately.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "AfterImageFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/AfterImageFlowPostProcessor")]
    class AfterImageFlowPostProcessor : FlowPostProcessor {
        #region Variables
        //REFS
        [SerializeField] private CharacterSheet _afterImage;
        [SerializeField] private Status _afterGlow;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] protected TacticMapFlowManager _flow;

        [SerializeField] private string _disappearAnim;

        #endregion

        protected override bool PostProcess(out IEnumerator postProcess) {
            // The found unit is not used here. The check only decides whether to run the routine;
            // false with a null routine leaves the flow nothing to wait on.
            if (!_playerParty.TryGetUnitAlive(_afterImage, out var after)) {
                postProcess = null;
                return false;
            }

            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess() {
            using (_playerParty.PoolUnitsAliveWithSheet(_afterImage, out var afterImages)) {
                foreach (var afterImage in afterImages) {
                    // Units with after-glow stay on the map and skip the whole focus-and-vanish
                    // sequence.
                    if (afterImage.HasStatus(_afterGlow)) continue;

                    yield return _flow.Camera.FocusNode(afterImage.CurrentNode);
                    yield return afterImage.View.PlayAnimRoutine(_disappearAnim, afterImage.CurrentDirection);
                    afterImage.KillImmediate(true);
                }
            }
        }
    }
}
