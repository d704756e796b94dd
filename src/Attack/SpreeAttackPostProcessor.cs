/*
 * When an attack, counting its nested attacks, kills at least one unit, each attacker with the
 * spree ability gains one stack of a configured status and shows ability feedback. The kill check
 * in PostProcess uses a pooled list that is released before the coroutine is created. The attacker
 * lists are pooled inside the coroutine.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "SpreeAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/SpreeAttackPostProcessor")]
    class SpreeAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] Ability _spree;
        [SerializeField] Status _status;
        [SerializeField] private string _feedback;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // The kill list only serves the count check and is disposed as soon as the block ends.
            using (attack.PoolUnitsKilledRecursive(out var kills))
            {
                if (kills.Count <= 0)
                {
                    postProcess = null;
                    return false;
                }
            }

            postProcess = Perform(attack);
            return true;
        }

        IEnumerator Perform(AttackContext attack)
        {
            using (attack.PoolAttackersRecursive(out var attackers))
            using (attackers.PoolUnitsWithAbility(_spree, out var found))
            {
                foreach (CharacterInstance attacker in found)
                {
                    attacker.AddStatus(_status, 1);
                    // Feedback plays one attacker after another, waiting for each to finish before
                    // the next.
                    yield return CharacterFeedback.FeedbackAbility(_feedback, attacker, _spree);
                }
            }
        }
    }
}
