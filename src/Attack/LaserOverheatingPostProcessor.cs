/*
 * Checks each attack in the context for a laser weapon that has fired too many consecutive shots,
 * and if so puts that weapon on cooldown and hurts its wielder. The public override hands back a
 * coroutine that walks the attacks, and each qualifying one is passed to TryOverheat in sequence.
 * Cooldown and self-damage are read from weapon characteristics of the attacker, so a zero value
 * for either simply skips that effect.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "LaserOverheatingPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/LaserOverheatingPostProcessor")]
    public class LaserOverheatingPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Characteristic _maxConsecutiveShots;
        [SerializeField]
        private Characteristic _selfInflictedDamage;
        [SerializeField]
        private Characteristic _cooldownDuration;
        [SerializeField]
        private Ability _laserOverheatingAbility;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // The override always schedules the coroutine; the check for whether any attack
            // qualifies happens lazily inside it.
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            // The handle that owns the pooled attack list is disposed when the coroutine ends or
            // is disposed, so the loop must not outlive it.
            using var _ = original.EnumerateAttacks(out var attacks);
            foreach (var attack in attacks)
            {
                var maxShots = attack.Attacker.GetWeaponValue(_maxConsecutiveShots);
                // A maximum of zero or less turns overheating off for that weapon, even when the
                // ability is present.
                if (maxShots > 0 && attack.HasAbility(_laserOverheatingAbility))
                {
                    yield return TryOverheat(attack, maxShots);
                }
            }
        }

        private IEnumerator TryOverheat(AttackContext attack, int maxShots)
        {
            // The weapon overheats at the limit, not past it: with maxShots 3, a shot count of 3
            // triggers it and 2 returns at once.
            if (attack.Weapon.ConsecutiveShots < maxShots)
            {
                yield break;
            }

            var cooldownDuration = attack.Attacker.GetWeaponValue(_cooldownDuration);
            // A non-positive duration leaves the weapon's current cooldown untouched.
            if (cooldownDuration > 0)
            {
                attack.Weapon.SetCooldown(cooldownDuration);
            }

            var selfDamage = attack.Attacker.GetWeaponValue(_selfInflictedDamage);
            if (selfDamage > 0)
            {
                attack.Attacker.TakeDamage(selfDamage);
                // Damage is applied before the animation is chosen, so a wielder killed by its own
                // weapon plays the death animation instead of the hit one, with revival ruled out.
                if (attack.Attacker.Alive)
                {
                    yield return attack.Attacker.PlayHit(attack.Direction, attack.AttackWeaponSuffix);
                }
                else
                {
                    yield return attack.Attacker.PlayDeath(attack.Direction, attack.AttackWeaponSuffix, ECanRevive.CannotRevive);
                }
            }
        }
    }
}
