/*
 * Grants surge adrenaline to attackers with a given ability when their hit struck at least a
 * minimum number of targets and the ability has not been counted as used this turn. PostProcess
 * scans the attack's enumerated hits and schedules work at the first qualifying one. The coroutine
 * then enumerates again and rewards the attacker of every qualifying hit, one after another.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Characters;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenuAttribute(fileName = "BrawnAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/BrawnAttackPostProcessor")]
    internal class BrawnAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private int _surgeBonus = 2;
        [SerializeField]
        private int _minimumHits = 2;
        [SerializeField]
        private Ability _ability;
        [SerializeField]
        private AbilityUsesCount _abilityUsesCount;
        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;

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

        /// <summary>
        /// With the default minimum of 2, a hit on two or more targets passes and a hit on one
        /// target fails. The uses-this-turn check is made per hit attacker, not per original
        /// attacker.
        /// </summary>
        private bool IsValid(AttackContext attack)
        {
            return attack.HasAbility(_ability) && attack.CountTargetsHit() >= _minimumHits
                   && !_abilityUsesCount.UsedThisTurn(attack.Attacker, _ability);
        }
        
        private IEnumerator PostProcess(AttackContext attack)
        {
            using (attack.EnumerateAttacks(out var hits))
            {
                foreach (var hit in hits)
                {
                    if (IsValid(hit))
                    {
                        yield return _applyAdrenaline.AddSurgeFeedback(hit.Attacker, _surgeBonus, _ability);
                    }
                }
            }
        }
    }
}
