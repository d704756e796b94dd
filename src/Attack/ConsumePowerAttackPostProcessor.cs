/*
 * Spends an attacker's power when a non-special attack with a given ability is made at maximum
 * power. PostProcess always schedules the coroutine. The coroutine goes through the attacks pooled
 * for that ability and, for each one that qualifies, optionally plays a text feedback and then
 * awaits clearing the power. Attacks are handled one after another.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ConsumePowerAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ConsumePowerAttackPostProcessor")]
    internal class ConsumePowerAttackPostProcessor : AttackPostProcessor
    {
        [Header("Conditions")]
        [SerializeField]
        private Ability _power;

        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;

        [SerializeField]
        private string _feedback;

        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(AttackContext context)
        {
            using (context.PoolAttacksWithAbility(_power, out var attacks))
            {
                foreach (var attack in attacks)
                {
                    if (!attack.IsSpecialAction && attack.HasAbility(_power)
                                                && _applyAdrenaline.IsAtMaxPower(attack.Attacker))
                    {
                        // A blank feedback string only skips the text; the power is still cleared.
                        if (!_feedback.IsNullOrWhitespace())
                        {
                            yield return CharacterFeedback.FeedbackAbility(_feedback, attack.Attacker, _power);
                        }

                        yield return _applyAdrenaline.ClearPower(attack.Attacker);
                    }
                }
            }
        }
    }
}
