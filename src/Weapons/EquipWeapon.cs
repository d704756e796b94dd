/*
 * Controls which weapon a character holds and which bonuses its weapons carry. The equip paths of
 * EquipWeapon end in Equip(unit, weapon), which refuses to switch while the unit has a lock status
 * and raises update callbacks on the old and the new weapon. EquipWeaponScope records the held
 * weapon, tries to equip a requested system and re-equips the recorded one on Dispose. Slot
 * placement runs SetBonuses, which ties abilities, modifiers and AoE overrides from three tables
 * to the weapon.
 */
using System;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Weapons;
using System.Collections.Generic;
using Rentetor.ValleLia.WeaponMods;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    /// <summary>
    /// Get one through Pool and dispose it once; when the switch succeeded, the requested system
    /// stays equipped only for the scope's lifetime.
    /// </summary>
    public class EquipWeaponScope : IPoolable, IDisposable
    {
        public bool Success { get; private set; }
        private CharacterInstance _unit;
        private WeaponInstance _previousWeapon;
        private EquipWeapon _equipWeapon;
        public EquipWeaponScope() { }
        public EquipWeaponScope(CharacterInstance unit, WeaponSystem requested, EquipWeapon equipWeapon)
        {
            SetUp(unit, requested, equipWeapon);
        }

        public static EquipWeaponScope Pool(CharacterInstance unit, WeaponSystem requested, EquipWeapon equipWeapon)
        {
            var result = StaticPooler<EquipWeaponScope>.Get();
            result.SetUp(unit, requested, equipWeapon);
            return result;
        }

        private void SetUp(CharacterInstance unit, WeaponSystem requested, EquipWeapon equipWeapon)
        {
            _unit = unit;
            // Must be read before TryEquip runs, since TryEquip changes the equipped weapon and
            // Dispose restores whatever is recorded here.
            _previousWeapon = unit.EquippedWeapon;
            _equipWeapon = equipWeapon;
            Success = equipWeapon.TryEquip(unit, requested);
        }

        public void Dispose()
        {
            // No restore happens when nothing matched or when the unit held no weapon before; in
            // the latter case the requested weapon stays equipped after the scope.
            if(Success && _equipWeapon.IsNotNull() && _unit.IsNotNull() && _previousWeapon.IsNotNull())
            {
                _equipWeapon.Equip(_unit, _previousWeapon);
            }
            // Runs in every case, so the scope must not be used after Dispose.
            StaticPooler.Free(this);
        }

        public void Prepare() { }
        public void ResetElement()
        {
            _unit = null;
            _previousWeapon = null;
            _equipWeapon = null;
        }
    }

    [CreateAssetMenu(fileName = "EquipWeapon", menuName = "ValleLia/TacticMap/Weapons/EquipWeapon")]
    public class EquipWeapon : RentetorScriptableObject
    {
        [SerializeField] private WeaponModAbilityTable _weaponModAbilityTable;
        [SerializeField] private AbilityWeaponModifiersTable _abilityModifiers;
        [SerializeField] private AbilityAoeOverrideTable _aoeOverrideTable;

        [SerializeField] private Characteristic _magazineSize;
        [SerializeField] private Characteristic _maxAmo;

        [SerializeField] private WeaponSlotsConstraints _weaponSlotsConstraints;
        /// <summary>
        /// A unit with any of these statuses cannot switch weapons through Equip or
        /// TryEquipValidWeapon.
        /// </summary>
        [SerializeField] private List<Status> _statusLockWeaponChange;

        /// <summary>
        /// Nothing happens for a null unit, for the weapon already held, or while a lock status is
        /// present.
        /// </summary>
        public void Equip(CharacterInstance unit, WeaponInstance weapon)
        {
            if (unit.IsNotNull())
            {
                if (unit.EquippedWeapon != weapon)
                {
                    if (CanChangeEquippedWeapon(unit))
                    {
                        // Captured before SetWeapon so that both the old and the new weapon get an
                        // update callback; the null-conditional calls skip either side when it is
                        // null.
                        var previousWeapon = unit.EquippedWeapon.Safe();
                        unit.SetWeapon(weapon);
                        previousWeapon?.CallUpdateCallback();
                        weapon.Safe()?.CallUpdateCallback();
                    }
                }
            }
        }

        /// <summary>
        /// index counts into FillWeapons order; when the lookup returns null, the held weapon is
        /// kept.
        /// </summary>
        public void Equip(CharacterInstance unit, int index)
        {
            using (var weapons = PoolableList<WeaponInstance>.Pool())
            {
                unit.FillWeapons(weapons.List);
                var weapon = weapons.List.SafeGetWithDefault(index);
                if (weapon.IsNotNull())
                {
                    Equip(unit, weapon);
                }
            }
        }

        public void EnsureValidWeaponEquipped(CharacterInstance unit)
        {
            if (unit.EquippedWeapon == null || !unit.EquippedWeapon.CanFire() || unit.EquippedWeapon.WasRemoved)
            {
                using (var weapons = PoolableList<WeaponInstance>.Pool())
                {
                    unit.FillWeapons(weapons.List);
                    // The first weapon in FillWeapons order that can fire is equipped; if none
                    // can, the unit keeps its current weapon, even a removed one.
                    foreach (var weapon in weapons.List)
                    {
                        if (weapon.CanFire())
                        {
                            Equip(unit, weapon);
                            return;
                        }
                    }
                }
            }
        }

        public void TryAdd(WeaponSheet sheet, CharacterInstance unit)
        {
            using (var validSlots = PoolableList<string>.Pool())
            {
                _weaponSlotsConstraints.FillValidSlots(sheet.System, validSlots.List);
                // Prefers the first empty valid slot; when every valid slot is taken, a random
                // valid slot is used instead.
                if (!unit.TryGetFirstEmptySlot(validSlots.List, out var id))
                {
                    id = validSlots.List.Random();
                }

                unit.SetWeaponOnSlot(sheet, id);
                SetBonuses(unit, unit.GetWeaponOnSlot(id), true);
            }
        }

        public void SetWeaponOnSlot(CharacterInstance unit, WeaponSheet weapon, string slotId)
        {
            // An invalid slot is only logged; the weapon is still placed and still gets its
            // bonuses.
            if (!_weaponSlotsConstraints.IsValidSlot(weapon?.System, slotId))
            {
                Debug.LogError(string.Format("Requesting invalid weapon {0} for slot {1}!", weapon, slotId));
            }
            unit.SetWeaponOnSlot(weapon, slotId);
            SetBonuses(unit, unit.GetWeaponOnSlot(slotId), true);
        }

        public void SetBonuses(CharacterInstance unit, bool toogle)
        {
            using (var weapons = PoolableList<WeaponInstance>.Pool())
            {
                unit.FillWeapons(weapons.List);
                foreach (var weapon in weapons.List)
                {
                    SetBonuses(unit, weapon, toogle);
                }
            }
        }

        public void ReloadWeapons(CharacterInstance unit)
        {
            using (var weapons = PoolableList<WeaponInstance>.Pool())
            {
                unit.FillWeapons(weapons.List);
                foreach (var weapon in weapons.List)
                {
                    // Both values are asked of the unit for this particular weapon, so each weapon
                    // reloads to its own magazine size and reserve.
                    int ammo = unit.GetWeaponValue(_magazineSize, weapon);
                    int maxAmmo = unit.GetWeaponValue(_maxAmo, weapon);
                    // Zero or negative max ammo marks infinite reserve. Each magazine adds its
                    // size, up to the max: with magazine 6 and max 30, Reload(6, 30).
                    if (maxAmmo <= 0)
                    {
                        // Infinite total ammo
                        maxAmmo = int.MaxValue;
                    }
                    weapon.Reload(ammo, maxAmmo);
                }
            }
            unit.CallUpdateCallback();
        }

        public void AddMagazines(CharacterInstance unit, int magazinesCount)
        {
            using (var weapons = PoolableList<WeaponInstance>.Pool())
            {
                unit.FillWeapons(weapons.List);
                foreach (var weapon in weapons.List)
                {
                    weapon.AddMagazines(magazinesCount);
                }
            }
        }

        /// <summary>
        /// Equips the first carried instance built from this exact sheet. The result is true once a
        /// match was handed to Equip, even if Equip changed nothing because the weapon was already
        /// held or a lock status blocked it.
        /// </summary>
        public bool TryEquip(CharacterInstance unit, WeaponSheet sheet)
        {
            bool wasEquippedAtSomePoint = false;
            using (var weapons = PoolableList<WeaponInstance>.Pool())
            {
                unit.FillWeapons(weapons.List);
                foreach (var wpnInst in weapons.List)
                {
                    if (wpnInst.Sheet == sheet)
                    {
                        Equip(unit, wpnInst);
                        wasEquippedAtSomePoint = true;
                        break;
                    }
                }
            }
            return wasEquippedAtSomePoint;
        }

        public bool TryEquip(CharacterInstance unit, WeaponSystem system)
        {
            bool wasEquippedAtSomePoint = false;
            using (var weapons = PoolableList<WeaponInstance>.Pool())
            {
                unit.FillWeapons(weapons.List);
                foreach (var wpnInst in weapons.List)
                {
                    if (wpnInst.Sheet.System == system)
                    {
                        Equip(unit, wpnInst);
                        wasEquippedAtSomePoint = true;
                        break;
                    }
                }
            }
            return wasEquippedAtSomePoint;
        }

        public bool TryEquip(CharacterInstance unit, List<WeaponSystem> validSystems)
        {
            // A matching weapon that is already held counts as success, and nothing changes.
            if(unit.EquippedWeaponMatchesSystem(validSystems))
            {
                return true;
            }
            
            // Systems are tried in list order, so with [A, B] and instances of both carried, the A
            // instance is equipped.
            foreach(var system in validSystems)
            {
                if(TryEquip(unit, system))
                {
                    return true;
                }
            }

            return false;
        }

        public void OverrideWeapon(CharacterInstance unit, WeaponInstance weapon, bool overrideAnim = false)
        {
            unit.OverrideWeapon(weapon, overrideAnim);
        }

        public void FillCanFireWeapons(CharacterInstance unit, EWeaponInstanceFilter filter, List<WeaponInstance> weapons)
        {
            unit.FillWeapons(weapons, filter);

            // Iterating from the end keeps the indices of unvisited items valid after RemoveAt;
            // the pass also prunes any entries the list held before the call.
            for (int i = weapons.Count - 1; i >= 0; i--)
            {
                if (!weapons[i].CanFire())
                {
                    weapons.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// A weapon without a character owner counts as equippable only when a vehicle owns it; a
        /// weapon already held by its owner always counts.
        /// </summary>
        public bool OwnerCanEquip(WeaponInstance weapon)
        {
            var asCharacter = weapon.Owner;
            if(asCharacter.IsNull())
            {
                return weapon.VehicleOwner.IsNotNull();
            }

            if(asCharacter.EquippedWeapon == weapon)
            {
                return true;
            }

            return CanChangeEquippedWeapon(asCharacter) && weapon.Owner == asCharacter;
        }

        public bool CanChangeEquippedWeapon(CharacterInstance unit)
        {
            return !unit.HasAnyStatus(_statusLockWeaponChange);
        }

        /// <summary>
        /// Switches to a weapon whose system canUseWeaponSystem accepts and reports in unequipped
        /// the weapon held before. Returns false when the unit is null, locked or no checker is
        /// given, when the held weapon already qualifies, or when no useable weapon qualifies.
        /// </summary>
        public bool TryEquipValidWeapon(CharacterInstance unit, ICanUseWeaponSystem canUseWeaponSystem, out WeaponInstance unequipped)
        {
            unequipped = null;
            if (unit.IsNull() || !CanChangeEquippedWeapon(unit) || canUseWeaponSystem == null)
            {
                return false;
            }
            if(unit.EquippedWeapon.IsNotNull() && unit.EquippedWeapon.Sheet.IsNotNull() && unit.EquippedWeapon.Sheet.System.IsNotNull() && canUseWeaponSystem.CanUse(unit.EquippedWeapon.Sheet.System))
            {
                return false;
            }
            using (unit.PoolUnitUseableWeapons(out List<WeaponInstance> weapons))
            {
                foreach(var w in weapons)
                {
                    if(w.Sheet.IsNotNull() && w.Sheet.System.IsNotNull() && canUseWeaponSystem.CanUse(w.Sheet.System))
                    {
                        // Read before Equip so it holds the previously held weapon, which may be
                        // null.
                        unequipped = unit.EquippedWeapon;
                        Equip(unit, w);
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// For one weapon, toggle true attaches and false detaches the abilities granted by its
        /// mods, the modifiers of every relevant ability for the weapon's system, and the AoE
        /// overrides.
        /// </summary>
        private void SetBonuses(CharacterInstance unit, WeaponInstance weapon, bool toggle)
        {
            var system = weapon.Sheet.System;
            AoEPatron overrider = default;

            using (PoolableList<Ability>.Pool(out var abilitiesFree))
            {
                using (PoolableList<Ability>.Pool(out var abilities2Free))
                {
                    using (PoolableList<WeaponModSheet>.Pool(out var modsFree))
                    {
                        // The unit's own abilities start the list, so they too can add modifiers
                        // and AoE overrides to this weapon.
                        unit.FillAbilitiesSelf(abilitiesFree);

                        weapon.SetOwner(unit);
                        if (weapon.TryFillMods(modsFree))
                        {
                            _weaponModAbilityTable.FillAbilities(modsFree, system, abilities2Free);
                            // Mod abilities are attached here but detached only after the loop, so
                            // in both directions the loop runs while they are attached.
                            if (toggle)
                            {
                                weapon.AddAbilities(abilities2Free, true);
                            }
                        }

                        weapon.FillAbilities(abilitiesFree);

                        foreach (var ability in abilitiesFree)
                        {
                            if (_abilityModifiers.TryGetValue(ability, system, out Modifiers modifiers))
                            {
                                weapon.AddModifiers(modifiers, toggle);
                            }

                            // On removal the override is cleared once per ability; with an empty
                            // ability list it is not cleared at all.
                            if (toggle == false)
                            {
                                weapon.OverrideAoePatron(null);
                            }
                            else if (_aoeOverrideTable.TryGetAoe(ability, ref overrider))
                            {
                                // overrider is passed by ref and kept across iterations, so when
                                // several abilities have an override, the last one in list order
                                // stays.
                                weapon.OverrideAoePatron(overrider);
                            }
                        }

                        if (!toggle)
                        {
                            weapon.AddAbilities(abilities2Free, false);
                        }
                    }
                }
            }
        }
    }
}
