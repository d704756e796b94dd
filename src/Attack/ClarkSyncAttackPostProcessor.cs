/*
 * Puts a mark status on the targets of a sync or complementary attack when that attack, or one of
 * its complementary attacks, carries a given ability. PostProcess picks the first carrier,
 * checking the attack itself before its complementary attacks. The coroutine marks that carrier's
 * character targets that are not yet marked, using the carrier's attacker as the source. Feedback
 * for each newly marked target starts at once, and all of it is awaited together.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ClarkSyncAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ClarkSyncAttackPostProcessor")]
    internal class ClarkSyncAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability _ability;
        [SerializeField]
        private Status _mark;
        [SerializeField]
        private string _feedback = "Guard Mark";

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            // Only complementary attacks or attacks that belong to a sync pass; any other attack
            // returns false before the ability lookup.
            if (!attack.IsComplementaryAttack && !attack.IsPartOfSync())
            {
                return false;
            }

            AttackContext abilityAttack = null;
            if (attack.HasAbility(_ability))
            {
                abilityAttack = attack;
            }
            else
            {
                foreach (var complementary in attack.ComplementaryAttacks)
                {
                    if (complementary.HasAbility(_ability))
                    {
                        abilityAttack = complementary;
                        break;
                    }
                }
            }

            if (abilityAttack != null)
            {
                postProcess = ApplyStatus(abilityAttack);
                return true;
            }
            else
            {
                return false;
            }
        }

        private IEnumerator ApplyStatus(AttackContext attack)
        {
            using (attack.PoolCharacterTargets(true, out var targets))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var target in targets)
                {
                    if (!target.HasStatus(_mark))
                    {
                        // The status is added before its feedback starts, and targets that are
                        // already marked get neither a new mark nor feedback.
                        target.AddStatus(attack.Attacker, _mark, true);
                        CoroutineHelper.StartAndAddRoutine(CharacterFeedback.FeedbackAbility(_feedback, target, _ability), routines);
                    }
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
    }
}
