/*
 * Grants bonus movement for every attack enumerated from the original that hit at least
 * _minimumHitTargets enemies or bosses. It also needs a configured ability whose weapon system
 * list is empty or includes the weapon's system. Unlike TacticalRetreatPostProcessor, there is no
 * range condition. Each bonus feedback is awaited before the next attack is checked.
 */
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.Weapons;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Rentetor.ValleLia.TacticMap.Attack.TacticalRetreatPostProcessor;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "TrevorTacticalRetreatAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/TrevorTacticalRetreatAttackPostProcessor")]
    public class TrevorTacticalRetreatAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private ApplyBonusMovement _applyBonus = null;
        [SerializeField] private List<BonusMovementByAbility> _abilityBonus = null;
        /// <summary>
        /// With the default of 2, an attack hitting a single enemy gets nothing, while one hitting
        /// two or more qualifies.
        /// </summary>
        [SerializeField] private int _minimumHitTargets = 2;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            foreach (var attack in original.EnumerateAttacks())
            {
                var attacker = attack.Attacker;
                if (PostProcess(attack, out var retreatEffect))
                {
                    yield return _applyBonus.AddBonusMovementFeedback(attacker, retreatEffect.BonusMovementPoints, retreatEffect.Ability);
                }
            }
        }

        private bool PostProcess(AttackContext attack, out BonusMovementByAbility bonus)
        {
            if (attack.CountEnemiesOrBossHit() < _minimumHitTargets)
            {
                bonus = null;
                return false;
            }

            return TryGetValidBonus(attack, out bonus);
        }

        private bool TryGetValidBonus(AttackContext attack, out BonusMovementByAbility bonus)
        {
            // An attack without a weapon gets no bonus, and Sheet is never read for it.
            if (attack.Weapon.IsNull())
            {
                bonus = null;
                return false;
            }

            var system = attack.Weapon.Sheet.System;
            foreach (var abilityBonus in _abilityBonus)
            {
                if (attack.HasAbility(abilityBonus.Ability))
                {
                    // An empty or null WeaponSystems list accepts any weapon system; the first
                    // entry in list order that passes wins.
                    if (abilityBonus.WeaponSystems.IsNullOrEmpty() || abilityBonus.WeaponSystems.Contains(system))
                    {
                        bonus = abilityBonus;
                        return true;
                    }
                }
            }
            bonus = null;
            return false;
        }
    }
}
