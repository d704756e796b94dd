/*
 * Gives one bonus action to attackers with a given ability whose dodge gain reaches a minimum.
 * PostProcess checks the attack's enumerated hits and, at the first valid one, schedules a
 * coroutine that enumerates again and rewards each valid hit's attacker. Special actions never
 * qualify in that path. TryAddBonus offers the same reward for a single unit without the
 * special-action rule.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using UnityEngine;
using Rentetor.ValleLia.TacticMap.Adrenaline;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    internal class BrickwallAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability _ability;
        [SerializeField]
        private int _minimumGain = 2;
        [SerializeField]
        private ApplyBonusAction _bonusAction;
        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;

        /// <summary>
        /// Returns null when the unit lacks the ability or its dodge gain is below the minimum, so
        /// callers must handle a null routine. With the default minimum of 2, a gain of 1 gives
        /// null and a gain of 2 gives the bonus-action routine.
        /// </summary>
        public IEnumerator TryAddBonus(CharacterInstance unit)
        {
            if (!unit.HasAbility(_ability) || _applyAdrenaline.GetDodgeGain(unit) < _minimumGain)
            {
                return null;
            }

            return _bonusAction.AddBonusAction(unit, 1, _ability);
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            using (attack.EnumerateAttacks(out var hits))
            {
                foreach (var hit in hits)
                {
                    if (IsValid(hit))
                    {
                        postProcess = PostProcess(attack);
                        return true;
                    }
                }
            }

            postProcess = null;
            return false;
        }

        private bool IsValid(AttackContext attack)
        {
            if (attack.IsSpecialAction || !attack.HasAbility(_ability))
            {
                return false;
            }

            return _applyAdrenaline.GetDodgeGain(attack.Attacker) >= _minimumGain;
        }
        
        private IEnumerator PostProcess(AttackContext attack)
        {
            using (attack.EnumerateAttacks(out var hits))
            {
                foreach (var hit in hits)
                {
                    if (IsValid(hit))
                    {
                        yield return _bonusAction.AddBonusAction(hit.Attacker, 1, _ability);
                    }
                }
            }
        }
    }
}
