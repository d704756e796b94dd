/*
 * Makes an attacker that carries the bleeding status take damage after its attack. PostProcess
 * schedules work only when that status is present. The coroutine builds an attack from the
 * attacker through GetAttackOnEntity with a fixed damage amount, overrides its weapon damage
 * suffix, and then applies and plays each resulting damage entry in turn. FillAttacks exposes the
 * same hit to callers that collect extra attacks.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap.Damage;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "BleedingAttackPostProcess", menuName = "ValleLia/TacticMap/AttackPostProcess/BleedingAttackPostProcess")]
    internal class BleedingAttackPostProcess : AttackPostProcessor
    {
        [SerializeField]
        private int _damage = 2;
        [SerializeField]
        private Status _bleeding;
        [SerializeField]
        private string _bleedingWeaponDamageSuffix = "handgun";
        [SerializeField]
        private string _feedback = "Bleeding";
        [SerializeField]
        private ApplyDamage _applyDamage;

        /// <summary>
        /// Adds the bleeding hit to the caller's list; null arguments or a missing status leave the
        /// list untouched. The added context is not disposed here, so it stays with the list's
        /// owner.
        /// </summary>
        public void FillAttacks(AttackContext attack, List<AttackContext> revengeHits)
        {
            if (attack == null || revengeHits == null || !attack.AttackerHasStatus(_bleeding))
            {
                return;
            }

            var revengeHit = attack.Attacker.GetAttackOnEntity(attack.Graph, _damage);
            revengeHits.Add(revengeHit);
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (attack.AttackerHasStatus(_bleeding))
            {
                postProcess = PostProcess(attack);
                return true;
            }
            else
            {
                postProcess = null;
                return false;
            }
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            using (var bleedingAttack = attack.Attacker.GetAttackOnEntity(attack.Graph, _damage))
            {
                bleedingAttack.SetOverrideAttackWeaponSuffix(_bleedingWeaponDamageSuffix);
                foreach (var hit in bleedingAttack.Hits)
                {
                    foreach (var dmg in hit.Damages.Values)
                    {
                        // Damage is taken first, then the bleeding status feedback is attached to
                        // this damage entry, and then its hit is played and awaited before the
                        // next entry starts.
                        _applyDamage.TakeDamage(dmg);
                        dmg.AppendHit(CharacterFeedback.FeedbackStatus(_feedback, attack.Attacker, _bleeding));
                        yield return _applyDamage.PlayHit(dmg, true);
                    }
                }
            }
        }
    }
}
