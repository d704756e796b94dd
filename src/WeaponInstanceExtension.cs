/*
 * Adds ownership-aware checks to weapons: whether the owning character has the weapon equipped,
 * may equip it, or may fire it, and gathers a weapon's abilities into a caller's list or set.
 * Every check starts from the weapon's own CanFire before consulting the owner. A weapon with no
 * character owner is judged by its vehicle's fuel, or allowed outright when it has no vehicle
 * either.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
    public static class WeaponInstanceExtension
    {
        public static bool IsEquippedByOwner(this WeaponInstance instance)
        {
            if (instance == null || instance.Owner == null)
                return false;
            // Reference comparison: true only when this exact instance is the owner's equipped
            // one.
            return instance.Owner.EquippedWeapon == instance;
        }

        public static bool OwnerCanEquip(this WeaponInstance weapon, EquipWeapon equipWeapon)
        {
            if (weapon.IsNull() || !weapon.CanFire())
                return false;

            return equipWeapon.OwnerCanEquip(weapon);
        }

        /// <summary>
        /// Without a character owner, the fuel cost is read through GetValueWithModifiers and
        /// compared with the vehicle's current fuel. With a character owner, the owner must be
        /// alive, able to attack, and have this weapon among its equipped weapons.
        /// </summary>
        public static bool OwnerCanFire(this WeaponInstance weapon, Characteristic fuelAttackCost)
        {
            if (weapon == null || !weapon.CanFire())
                return false;
            CharacterInstance owner = weapon.Owner;
            
            if (owner.IsNull())
            {
                if (weapon.VehicleOwner.IsNull())
                    return true;
                
                int fuelConsumptionWithModifiers = weapon.GetValueWithModifiers(fuelAttackCost);
                return weapon.VehicleOwner.CurrentFuel >= fuelConsumptionWithModifiers;
            }

            if (!owner.Alive)
                return false;

            if (!owner.CanAttack())
                return false;
            
            // The pooled list is returned when the using block exits, including on the return
            // inside it.
            using (PoolableList<WeaponInstance>.Pool(out List<WeaponInstance> equippedWeapons))
            {
                owner.FillWeapons(equippedWeapons, EWeaponInstanceFilter.Equipped);
                return equippedWeapons.Contains(weapon);
            }
        }

        /// <summary>
        /// Sheet abilities come first, then runtime ones. A weapon without a sheet adds nothing,
        /// not even its additional abilities.
        /// </summary>
        public static void FillAbilities(this WeaponInstance weapon, List<Abilities.Ability> abilities)
        {
            if (weapon.IsNull() || weapon.Sheet.IsNull())
                return;

            weapon.Sheet.FillAbilities(abilities);
            weapon.TryFillAdditionnalAbilities(abilities);
        }

        public static void FillAbilities(this WeaponInstance weapon, HashSet<Abilities.Ability> abilities)
        {
            if (weapon.IsNull() || weapon.Sheet.IsNull())
                return;

            weapon.Sheet.FillAbilities(abilities);
            weapon.TryFillAdditionnalAbilities(abilities);
        }
    }
}
