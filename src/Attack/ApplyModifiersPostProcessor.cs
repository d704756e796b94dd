/*
 * Applies per-ability stat modifiers to the targets of an attack once it resolves. PostProcess
 * pools the targets that were actually hit and the attacker's unit and weapon abilities. It then
 * uses the CanApply overloads to test whether any target and ability pair qualifies. Only then
 * does it hand both pooled lists to the Apply coroutine, which owns them from that point and frees
 * them at the end. The same pair check runs again during the loop, so a non-cumulative modifier
 * added earlier in the loop blocks a later pair with the same mods.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ApplyModifiersPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ApplyModifiersPostProcessor")]
    internal class ApplyModifiersPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private AbilityRequireDamageDoneTable _requiresDamageDone;
        [SerializeField]
        private AbilityAttackAppliedModifiersTable _modifiersTable;

        /// <summary>
        /// Returns true with a coroutine only when at least one pair qualifies. On false, both
        /// pooled lists are freed here, because nothing else will hold them.
        /// </summary>
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            var targets = PoolableList<CharacterInstance>.Pool();
            attack.FillTargets(targets.List, TargetsContext.ETargetFilter.ActualOnly);
            var abilities = PoolableList<Ability>.Pool();
            attack.Attacker.FillUnitAndWeaponAbilities(abilities.List);

            if (CanApply(attack, targets.List, abilities.List))
            {
                // Both pooled lists now belong to the coroutine, which returns them to the pool
                // only after its last pair, so the enumerator has to run to completion.
                postProcess = Apply(attack, targets, abilities);
                return true;
            }
            else
            {
                targets.Free();
                abilities.Free();
                postProcess = null;
                return false;
            }
        }

        private bool CanApply(AttackContext attack, List<CharacterInstance> targets, List<Ability> abilities)
        {
            foreach (var target in targets)
            {
                if (CanApply(attack, target, abilities))
                {
                    return true;
                }
            }

            return false;
        }

        private bool CanApply(AttackContext attack, CharacterInstance target, List<Ability> abilities)
        {
            foreach (var ability in abilities)
            {
                if (CanApply(attack, target, ability, out var _))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A pair qualifies when the ability has a table entry, when the attack damaged the target
        /// if the ability requires damage done, and when the modifier is cumulative or the target
        /// does not already carry its mods. The modifier is null when the damage check fails early.
        /// </summary>
        private bool CanApply(AttackContext attack, CharacterInstance target, Ability ability, out LimitedModifier modifier)
        {
            var requiresDamage = _requiresDamageDone.GetRequiresDamageDone(ability);
            modifier = null;

            if (requiresDamage && !attack.ReceivesDamage(target))
            {
                return false;
            }

            if (!_modifiersTable.TryGetValue(ability, out modifier))
            {
                return false;
            }

            return modifier.Cumulative || !target.ContainsModifiers(modifier.Mods);
        }

        private IEnumerator Apply(AttackContext attack, PoolableList<CharacterInstance> targets, PoolableList<Ability> abilities)
        {
            foreach (var target in targets.List)
            {
                foreach (var ability in abilities.List)
                {
                    if (CanApply(attack, target, ability, out var modifiers))
                    {
                        yield return Apply(target, ability, modifiers);
                    }
                }
            }

            targets.Free();
            abilities.Free();
        }

        private IEnumerator Apply(CharacterInstance target, Ability ability, LimitedModifier modifiers)
        {
            yield return CharacterFeedback.FeedbackAbility(ability.DisplayName, target, ability);

            // Turn charges applied outside the player's turn get one extra charge, so a
            // ChargeCount of 2 becomes 3; every other case uses the count unchanged.
            var chargeCount = modifiers.ChargeType == EChargeType.Turn && !_flow.IsPlayerTurn ?
                modifiers.ChargeCount + 1 :
                modifiers.ChargeCount;
            target.AddModifiers(modifiers.Mods, modifiers.ChargeType, chargeCount);
        }
    }
}
