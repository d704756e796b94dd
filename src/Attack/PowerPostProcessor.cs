/*
 * Grants bonus power through the adrenaline component after an attack that killed at least one
 * enemy or boss. The override hands back a coroutine only when the attack carries the power or
 * empower ability. That coroutine rewards holders of each ability in turn, power holders first and
 * empower holders second.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "PowerPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/PowerPostProcessor")]
    internal class PowerPostProcessor : AttackPostProcessor
    {
        [SerializeField] private Ability _power = default;
        [SerializeField] private Ability _empower = default;
        [SerializeField] private int _bonusPower = 1;
        [SerializeField] private ApplyAdrenaline _applyAdrenaline = default;

        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            // && binds tighter than ||, so this returns false when neither ability is present, or
            // when nothing was killed even if one is. Example: an empower attack that kills zero
            // enemies returns false.
            if (context.HasAbility(_power) == false && context.HasAbility(_empower) == false || context.CountEnemiesOrBossKilledRecursive() <= 0)
            {
                postProcess = null;

                return false;
            }

            postProcess = PostProcess(context);

            return true;
        }
        private IEnumerator PostProcess(AttackContext context)
        {
            // Each pooled list stays alive across the yields inside its using block and is
            // released when the coroutine leaves that block.
            using (context.PoolAttacksWithAbility(_power, out List<AttackContext> powerAbilityHolders))
            {
                foreach (AttackContext powerAbilityHolder in powerAbilityHolders)
                {
                    // Power pays out only on special actions, while empower holders below get the
                    // bonus on every qualifying attack.
                    if (powerAbilityHolder.IsSpecialAction == false) continue;

                    yield return _applyAdrenaline.AddPower(powerAbilityHolder.Attacker, _bonusPower, _power);
                }
            }

            using (context.PoolAttacksWithAbility(_empower, out List<AttackContext> empowerAbilityHolders))
            {
                foreach (AttackContext empowerAbilityHolder in empowerAbilityHolders)
                {
                    yield return _applyAdrenaline.AddPower(empowerAbilityHolder.Attacker, _bonusPower, _empower);
                }
            }
        }
    }
}
