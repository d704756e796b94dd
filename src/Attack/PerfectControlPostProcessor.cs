/*
 * Mind-controls the enemies caught by a perfect control attack that fills its area. Each attack
 * with the ability that lacks the mind control ability is checked. If it hit at least as many
 * targets as its weapon's area has nodes, every enemy among those targets gets the mind control
 * status for 1 from the attacker, followed by feedback.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "PerfectControlPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/PerfectControlPostProcessor")]
    public class PerfectControlPostProcessor : AttackPostProcessor
    {
        [Header("Perfect Control")]
        [SerializeField] private Ability _perfectControl;
        [SerializeField] private string _perfectControlFeedback;

        [Header("Mind Control")]
        [SerializeField] private Status _mindControlStatus;
        [SerializeField] private Ability _mindControlAbility;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (!attack.HasAbility(_perfectControl))
            {
                postProcess = null;
                return false;
            }
            
            postProcess = PostProcess(attack);
            return true;
        }

        
        private IEnumerator PostProcess(AttackContext attack)
        {
            using (attack.PoolAttacksWithAbility(_perfectControl, out var attacksWithAbility))
            {
                foreach (var attackWithAbility in attacksWithAbility)
                {
                    // Attacks that already carry the mind control ability are skipped entirely.
                    if (attackWithAbility.HasAbility(_mindControlAbility))
                    {
                        continue;
                    }

                    using var pooled = attackWithAbility.PoolTargetsHit(out var targets);
                    // Example: with a four-node area, four targets hit applies the status, while
                    // three hit does nothing and shows no feedback.
                    if (targets.Count >= attackWithAbility.Weapon.Aoe.GetNodesCount())
                    {
                        foreach (var target in targets)
                        {
                            if (target.IsEnemy())
                            {
                                target.GetCharacterTarget().AddStatus(attackWithAbility.Attacker, _mindControlStatus, 1);
                            }
                        }
                        
                        yield return CharacterFeedback.FeedbackAbility(_perfectControlFeedback, attackWithAbility.Attacker, _perfectControl);
                    }
                }
            }
        }
    }
}
