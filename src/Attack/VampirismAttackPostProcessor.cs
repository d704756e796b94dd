/*
 * Heals attackers for each configured vampirism ability according to how many units their attacks
 * hit or killed. The post-processor walks every attack in the chain and starts one heal-feedback
 * routine per attack, running them side by side. Each routine plays its heals one after another,
 * once for each ability that applies. PoolHeals computes the same amounts without playing
 * anything, summing them per attacker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.TacticMap.Heal;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "VampirismAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/VampirismAttackPostProcessor")]
    internal class VampirismAttackPostProcessor : AttackPostProcessor
    {
        /// <summary>
        /// Each entry pairs an ability with a per-unit heal amount and says whether kills or hits
        /// are counted.
        /// </summary>
        [SerializeField] List<SVampirism> _vampirisms = default;
        [SerializeField] HealManager _healManager = default;

        /// <summary>
        /// Returns a pool handle that the caller disposes; the dictionary holds the summed heal for
        /// each attacker.
        /// </summary>
        public PoolableDictionary<CharacterInstance, int> PoolHeals(AttackContext attack, out Dictionary<CharacterInstance, int> heals)
        {
            PoolableDictionary<CharacterInstance, int> pool = PoolableDictionary<CharacterInstance, int>.Pool(out heals);
            using (attack.EnumerateAttacks(out List<AttackContext> attacks))
            {
                foreach (AttackContext childAttack in attacks) // Attacks
                {                    
                    // Child attacks with no attacker are skipped, since there is no one to heal.
                    if (childAttack.Attacker.IsNull()) continue;
                    foreach (SVampirism vampirism in _vampirisms) // Abilities
                    {
                        // Validity and amount are checked against the child attack, so each
                        // child attacker is credited the amount its own attack earns
                        // for each valid ability.
                        if (vampirism.IsValid(childAttack, out int healedAmount)) // Heal valid
                        {
                            // An attacker with several child attacks or several valid abilities
                            // gets the sum. Example: a heal of 4 and then a heal of 6 gives 10.
                            if (!heals.TryGetValue(childAttack.Attacker, out int currentHeal))
                            {
                                heals[childAttack.Attacker] = healedAmount;
                            }
                            else
                            {
                                heals[childAttack.Attacker] += healedAmount;
                            }
                        }
                    }
                }
            }

            return pool;
        }

        /// <summary>
        /// This post-processor always reports work to do; whether any heal happens is decided
        /// inside the routine.
        /// </summary>
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;                
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            using (attack.EnumerateAttacks(out List<AttackContext> attacks))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                foreach (AttackContext childAttack in attacks)
                {
                    // One routine starts per child attack, so heals for different attacks play at
                    // the same time.
                    CoroutineHelper.StartAndAddRoutine(Run(childAttack), routines);
                }

                // The post-process finishes only after every child routine completes.
                yield return CoroutineHelper.WaitForRoutines(routines);
            }

            yield break;
        }

        private IEnumerator Run(AttackContext attack)
        {
            foreach (SVampirism vampirism in _vampirisms) // Abilities
            {
                // Abilities are checked in list order, and each valid one waits for its heal
                // feedback before the next is checked.
                if (vampirism.IsValid(attack, out int healedAmount)) // Heal valid
                {
                    yield return _healManager.HealFeedback(attack.Attacker, healedAmount, vampirism.ability);
                }
            }
        }

        [Serializable]
        private struct SVampirism
        {
            public Abilities.Ability ability;
            /// <summary>
            /// When true, only killed units count toward the heal; otherwise every unit hit counts.
            /// </summary>
            public bool requireTargetsKilled;
            public int heal;

            public bool IsValid(AttackContext attack, out int healedAmount)
            {
                if(!attack.HasAbility(ability))
                {
                    healedAmount = 0;
                    return false;
                }
                // Example: heal 5 with requireTargetsKilled and 2 kills gives 10. Without the flag
                // and with 3 hits, it gives 15.
                int count = requireTargetsKilled ? attack.CountUnitsKilled() : attack.CountUnitsHit();
                healedAmount = heal * count;
                // A count of zero still gives a valid heal of 0; only a negative heal makes the
                // result invalid.
                return healedAmount >= 0;
            }
        }
    }
}
