/*
 * Finds a free follow-up attack for a party member when another party member attacks with one of
 * the configured trigger weapons. The entry method checks the triggering attack first, then walks
 * the party in order and returns the first member whose attempt succeeds. Each attempt builds an
 * attack from the member's own node aimed at the triggering attack's pivot, sets its cost to zero,
 * and keeps it only if the pivot is reachable.
 */
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Weapons;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "CombinedBombingComputer", menuName = "ValleLia/TacticMap/SynchronisationComputer/CombinedBombingComputer")]
    internal class CombinedBombingComputer : SynchronizationBaseComputer
    {
        [SerializeField] CharacterParty _playerParty = default;
        [SerializeField] Ability _synchronization = default;
        /// <summary>
        /// Weapon systems the triggering attack must use for a sync to happen; a weapon chain that
        /// is null at any step is looked up here as null.
        /// </summary>
        [SerializeField] List<WeaponSystem> _validAttackerWeapon = default;        
        /// <summary>
        /// The only system a partner's equipped weapon may have for it to join the combined attack.
        /// </summary>
        [SerializeField] WeaponSystem _syncAttackWeapon = default;

        protected override bool TryGetAttack(SynchronizationContext context, out SSyncAction sync)
        {
            CharacterInstance attacker = context.Attack.Attacker;
            if(!_playerParty.IsInParty(attacker) || !AttackerUseValidWeaponToTriggerSync(context.Attack))
            {
                sync = default;
                return false;
            }

            // Party order decides the winner: if two members qualify, only the first listed one is
            // returned.
            foreach (CharacterInstance playerUnit in _playerParty.Instances)
            {
                if (TryGetAttack(context, playerUnit, out AttackContext attack))
                {
                    sync = GetSynchronizedAttack(attack);
                    return true;
                }
            }

            sync = default;
            return false;
        }

        private bool AttackerUseValidWeaponToTriggerSync(AttackContext attack)
        {
            WeaponSystem weaponSystem = attack?.Weapon?.Sheet?.System;
            return _validAttackerWeapon.Contains(weaponSystem);
        }

        private bool HasValidWeaponForSyncAttack(CharacterInstance unit)
        {
            // Each link is null-checked before the next dereference, and a weapon that cannot fire
            // rules the unit out even when its system matches.
            if (unit.IsNull() || unit.EquippedWeapon.IsNull() || !unit.EquippedWeapon.CanFire() || unit.EquippedWeapon.Sheet?.System == null) return false;
            return unit.EquippedWeapon.Sheet.System == _syncAttackWeapon;
        }

        private bool TryGetAttack(SynchronizationContext context, CharacterInstance playerUnit, out AttackContext attack)
        {
            AttackContext baseAttack = context.Attack;
            attack = null;
            if (!_playerParty.IsInParty(playerUnit) || context.IsAlreadyAttacker(playerUnit) || !playerUnit.HasAbility(_synchronization) ||
                !HasValidWeaponForSyncAttack(playerUnit))
                return false;

            // The new attack reuses the triggering attack's pivot rather than searching for a
            // target, so it only works if that same point is reachable from the partner's node.
            attack = context.CreateSynchronizedAttack(playerUnit, playerUnit.CurrentNode, baseAttack.Pivot);
            // The synchronized attack costs the partner nothing.
            attack.SetCost(0);
            bool isValid = IsValidAttack(attack);
            //Free the attack if it is not valid
            if (!isValid) attack.Dispose();
            return isValid;
        }

        private bool IsValidAttack(AttackContext attack)
        {
            // The pivot must be among the new attack's range nodes before the helper's wider check
            // is consulted.
            return attack.RangeContext.Nodes.Contains(attack.Pivot) && SynchronizationHelper.IsValid(attack);
        }
    }
}
