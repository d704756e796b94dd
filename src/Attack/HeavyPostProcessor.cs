/*
 * Puts the weapon of every heavy attack in the chain on cooldown. The override always returns a
 * coroutine that walks all attacks from EnumerateAttacks. For each one carrying the heavy ability,
 * it sets the configured cooldown and plays a cooldown feedback, one attack after another.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "HeavyPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/HeavyPostProcessor")]
    public class HeavyPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability         _heavy;
        [SerializeField]
        private IntValueRef     _cooldown;


        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            using (original.EnumerateAttacks(out var attacks))
            {
                foreach (AttackContext attack in attacks)
                {
                    if (attack.HasAbility(_heavy))
                    {
                        // The cooldown value is read each time a heavy attack is reached, not once
                        // up front.
                        attack.Weapon.SetCooldown(_cooldown.GetValue);
                        yield return CharacterFeedback.FeedbackAbility("Cooldown", attack.Attacker, _heavy);
                    }
                }
            }
        }
    }
}
