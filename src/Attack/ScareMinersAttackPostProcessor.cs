/*
 * When a living attacker with the configured mummy status attacks, plays a fear sequence on every
 * miner among its targets, facing the reversed attack direction. PostProcess first confirms that
 * at least one miner is present. It then passes the pooled target list to the coroutine, which
 * frees it after every scare has finished. With no miner, the list is freed at once. All miners
 * are scared at the same time, and the coroutine waits for the slowest one.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;
using Status = Rentetor.ValleLia.Abilities.Ability;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ScareMinersAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ScareMinersAttackPostProcessor")]
    internal class ScareMinersAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Status _mummy;

        /// <summary>
        /// Animation names played in order: transition to afraid, look around afraid, then the idle
        /// afraid loop.
        /// </summary>
        [SerializeField] string _toAfraidAnim = "normalToAfraid"; 
        [SerializeField] string _lookAroundAfraidAnim = "lookaroundAfraid";
        [SerializeField] string _idleAfraidAnim = "idleAfraid";

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;

            if (!attack.Attacker.Alive || !attack.AttackerHasStatus(_mummy)) return false;

            TargetList targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.All);

            foreach (Target target in targets)
            {
                if (target.TryGetMinerTarget(out var _))
                {
                    // The list is not freed on this path, because the coroutine now owns it and
                    // frees it at its end.
                    postProcess = PostProcess(targets, attack.Direction.Reverse());
                    return true;
                }
            }

            targets.Free();

            return false;
        }

        private IEnumerator PostProcess(TargetList targets, EDirection direction)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var list))
            {
                foreach (Target target in targets)
                {
                    if (target.TryGetMinerTarget(out var miner))
                    {
                        // Each scare is started right away and added to the list, so all miners
                        // animate in parallel.
                        CoroutineHelper.StartAndAddRoutine(Scare(miner, direction), list);
                    }
                }

                yield return CoroutineHelper.WaitForRoutines(list);
            }

            targets.Free();
        }

        private IEnumerator Scare(MinerInstance miner, EDirection direction)
        {
            // The current loop is cancelled before the one-shot afraid animations play.
            miner.View.CancelLoop();
            yield return miner.View.PlayAnimRoutine(_toAfraidAnim, direction);

            yield return miner.View.PlayAnimRoutine(_lookAroundAfraidAnim, direction);

            miner.View.PlayLoop(_idleAfraidAnim, direction);
            miner.SetHideAfterDeath(false);
        }
    }
}
