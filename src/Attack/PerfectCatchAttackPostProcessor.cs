/*
 * Rewards targets with the perfect catch ability that took no damage from an attack. Every target
 * hit is gathered recursively and filtered to those holding the ability. Each character among them
 * whose damage from the attack is zero or less then gains power through ApplyAdrenaline, one after
 * another.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "PerfectCatchAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/PerfectCatchAttackPostProcessor")]
    internal class PerfectCatchAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Ability _perfectCatch;
        [SerializeField] private int _bonusPower = 1;

        [SerializeField] private ApplyAdrenaline _applyAdrenaline;

        /// <summary>
        /// Always returns a coroutine, even when no target qualifies; the checks happen only while
        /// it runs.
        /// </summary>
        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(AttackContext context)
        {
            yield return PerfectCatch(context);
        }

        private IEnumerator PerfectCatch(AttackContext context)
        {
            using (context.PoolTargetsHitRecursive(out var targetsHit))
            {
                using (targetsHit.PoolTargetsWithAbility(_perfectCatch, out var targetsToCheck))
                {
                    if (targetsToCheck.Count == 0)
                    {
                        yield break;
                    }

                    foreach (var target in targetsToCheck)
                    {
                        // Example: a target dealt 0 damage gains _bonusPower, which defaults to 1,
                        // while a target dealt 2 gains nothing.
                        if (context.GetDamageDoneOn(target) <= 0)
                        {
                            if (target.TryGetCharacterTarget(out var unit))
                            {
                                yield return _applyAdrenaline.AddPower(unit, _bonusPower, _perfectCatch);
                            }
                        }
                    }
                }
            }
        }
    }
}
