/*
 * Gives the motivation status to the attackers of every attack with the max-sync ability once
 * enough other attackers have joined the sync. The override returns no coroutine unless the attack
 * itself has the ability. The coroutine then counts qualifying complementary attacks before
 * deciding.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "MaxSyncPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/MaxSyncPostProcessor")]
    public class MaxSyncPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Status _motivation;
        [SerializeField]
        private int _requiredSyncs = 2;

        [Header("Max Sync")]
        [SerializeField]
        private Ability _maxSync;
        [SerializeField]
        private string _feedback;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // Returning false with a null coroutine tells the caller there is nothing to run for
            // this attack.
            if (!attack.HasAbility(_maxSync))
            {
                postProcess = null;
                return false;
            }
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            var requiredSyncs = 0;
            foreach (var complementaryAttack in original.ComplementaryAttacks)
            {
                // Complementary attacks made by the same attacker are not counted, so only other
                // attackers taking part in the sync add toward the threshold.
                if (complementaryAttack.IsPartOfSync() && original.Attacker != complementaryAttack.Attacker)
                {
                    requiredSyncs++;
                }
            }
            // With the default threshold of 2, two sync partners with different attackers grant
            // motivation, while a single partner does not.
            if (requiredSyncs >= _requiredSyncs)
            {
                using var syncPartners = original.PoolAttacksWithAbility(_maxSync, out var syncAttackers);
                // Every attack with the ability gets the status and its feedback, played one
                // attacker at a time.
                foreach (var attack2 in syncAttackers)
                {
                    attack2.Attacker.AddStatus(attack2.Attacker, _motivation, true);
                    yield return CharacterFeedback.FeedbackAbility(_feedback, attack2.Attacker, _maxSync);
                }
            }
        }
    }
}
