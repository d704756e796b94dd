/*
 * Plays out the delayed hits that belong to the player, one after another. For each pooled hit, it
 * builds an attack from the hit's attacker, origin and pivot, marks it dummy and delayed with the
 * hit's owner, and focuses the camera on its origin. It then runs the attack and its post process
 * before removing the hit from the shared list. It returns false without a coroutine when no
 * player hit exists.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "PerformPlayerDelayedHitsFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/PerformPlayerDelayedHitsFlowPostProcessor")]
    internal class PerformPlayerDelayedHitsFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private DelayedHitsListValue _delayedHits = default;
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private AttackFactory _attackFactory = default;
        [SerializeField] private AttackManager _attackManager = default;
        [SerializeField] private AttackPostProcess _attackPostProcess = default;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            if (!_delayedHits.HasPlayerHit())
            {
                postProcess = null;
                return false;
            }

            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess()
        {
            using (_delayedHits.PoolPlayerHits(out var hits))
            {
                foreach (var hit in hits)
                {
                    // The attack is disposed when this block ends, after its post process and
                    // before the hit is removed.
                    using (var attack = _attackFactory.CreateAttack(_flow.TacticMap, hit.attacker, hit.origin, hit.pivot))
                    {
                        attack.SetIsDummy(true);
                        attack.SetIsDelayed(true);
                        attack.SetOwner(hit.Owner);
                        yield return _flow.Camera.FocusNode(attack.Origin);
                        yield return _attackManager.Attack(attack);
                        yield return _attackPostProcess.PostProcess(attack);
                    }

                    // The hit is removed only after its attack has fully played.
                    _delayedHits.Remove(hit);
                }
            }
        }
    }
}
