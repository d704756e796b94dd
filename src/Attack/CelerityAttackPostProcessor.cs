/*
 * Gives attackers bonus movement when a hit carries the celerity ability, or carries the overkill
 * celerity ability and at least one enemy or boss was killed. PostProcess only decides whether to
 * schedule. Run starts one movement-feedback routine per enumerated hit straight away and waits
 * for all of them together, so the feedback plays in parallel rather than in sequence.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenuAttribute(fileName = "CelerityAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/CelerityAttackPostProcessor")]
    internal class CelerityAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private int _bonusMovement = 3;
        [SerializeField]
        private Ability _celerity;
        [SerializeField]
        private Ability _overkillCelerity;
        [SerializeField]
        private ApplyBonusMovement _applyBonusMovement;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            using (attack.EnumerateAttacks(out var hits))
            {
                foreach (var hit in hits)
                {
                    if (hit.HasAbility(_celerity)
                        || (hit.HasAbility(_overkillCelerity) && hit.CountEnemiesOrBossKilledRecursive() > 0))
                    {
                        postProcess = Run(attack);
                        return true;
                    }
                }

                postProcess = null;
                return false;
            }
        }

        private IEnumerator Run(AttackContext attack)
        {
            // The hit enumeration and the routine list are both pooled and are released only after
            // every started routine has finished.
            using (attack.EnumerateAttacks(out var hits))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var hit in hits)
                {
                    CoroutineHelper.StartAndAddRoutine(_applyBonusMovement.AddBonusMovementFeedback(
                        hit.Attacker, _bonusMovement, _celerity), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
    }
}
