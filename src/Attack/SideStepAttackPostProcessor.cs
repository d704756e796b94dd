/*
 * After an attack, finds the hit targets that carry the sidestep status and optionally consumes
 * that status from them. It then applies a configured status to the attacker and shows feedback.
 * PostProcess always returns true, and the real decision happens inside the coroutine. The
 * coroutine stops with no effect when no hit target has the status.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "SideStepAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/SideStepAttackPostProcessor")]
    class SideStepAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Status _sidestep;
        [SerializeField][Header("If true, Sidestep will be consumed after triggering once.")] bool _consumeStatus;
        [SerializeField, Header("This status will be applied to any attacker.")] Status _appliedStatus;
        [SerializeField]string _feedback = "Nemesis";

        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess(context);
            return true;
        }

        IEnumerator PostProcess(AttackContext context)
        {
            // Using declarations release both pooled lists when the coroutine ends, including
            // through the early yield break.
            using var _1 = context.PoolTargetsHitRecursive(out var targets);
            using var _2 = targets.PoolTargetsWithStatus(_sidestep, out var characters);

            if (characters.Count == 0) yield break;
            if (_consumeStatus)
            {
                foreach (Target target in characters)
                {
                    if (target.TryGetCharacterTarget(out var character))
                    {
                        // Passing false is how the status is consumed when _consumeStatus is set.
                        character.AddStatus(_sidestep, false);
                    }
                }
            }

            // The attacker receives the status once, however many targets sidestepped.
            context.Attacker.AddStatus(_appliedStatus, true);

            yield return CharacterFeedback.FeedbackStatus(_feedback, context.Attacker, _sidestep);
        }
    }
}
