/*
 * Holds a character's weapons, special actions and per-turn attack budget, and passes hit, death
 * and revive animations to its view. Each Init overload creates weapons through InitWeapon, which
 * appends to the weapon list, and the enemy and vehicle overloads then equip the first weapon
 * through EquipWeapon, which swaps sheet modifiers and updates the view. The Restore methods copy
 * saved data onto weapons by list index, so they depend on creation order. Attack points are set
 * with SetActions and lowered by ConsumeAttackPoint, and they gate CanAttack and the listed
 * special actions, while forced actions skip the point check until used. Removed weapons stay in
 * the list but no longer occupy their slot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Extensions.Logging;
using Rentetor.Extensions.StringExt;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Vehicles;
using Rentetor.ValleLia.WeaponMods;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Values;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Characters
{
    public class CharacterAttack : MonoBehaviour
    {
        [SerializeField] private CharacterInstanceView _view;
        /// <summary>
        /// Cloned by InitWeapon under this object's transform, once per weapon.
        /// </summary>
        [SerializeField] private WeaponInstance _weaponPrefab;

        private List<WeaponInstance> _weapons;
        private List<SpecialActionProxy> _specialActions;
        private bool _lockDirectionForTakeDamage;
        /// <summary>
        /// Actions granted on top of the regular list; they stay usable at zero attack points until
        /// OnUseAction takes them out.
        /// </summary>
        private List<SpecialActionProxy> _forceAvailableActions;

        private List<WeaponInstance> Weapons => _weapons ??= new List<WeaponInstance>(5);
        internal List<SpecialActionProxy> SpecialActions => _specialActions ??= new List<SpecialActionProxy>(10);
        private List<SpecialActionProxy> ForceAvailableActions => _forceAvailableActions ??= new List<SpecialActionProxy>(10);

        public int AttackActionPoints { get; private set; }
        public int AttacksPerformedThisTurn { get; private set; }
        public int SpecialActionsPerformedThisTurn { get; private set; }
        public int BonusActionPoints { get; private set; }
        public WeaponInstance EquippedWeapon { get; private set; }
        public SpecialActionProxy CurrentSpecialAction { get; private set; }

        public int WeaponsCount => this.Weapons.Count;
        public CharacterInstanceView View => _view;

        /// <summary>
        /// Each config entry becomes a weapon with its ammo, magazines, mods and slot, and the
        /// first special action becomes current; unlike the other overloads, no weapon is equipped
        /// here.
        /// </summary>
        public void Init(CharacterMissionConfig config, CharacterInstance owner)
        {
            foreach (WeaponMissionConfig weapon in config.weapons)
            {
                InitWeapon(weapon.sheet, weapon, owner);
            }

            this.SpecialActions.AddRange(config.SpecialActions);
            CurrentSpecialAction = this.SpecialActions.SafeGet(0);
        }

        /// <summary>
        /// Weapons come from the enemy sheet for the given level through a pooled list released
        /// when the method exits; without a config they get no ammo, mods or slot here.
        /// </summary>
        public void Init(EnemySheet enemy, Abilities.Abilities abilities, Characteristics.Modifiers modifiers, int level, CharacterInstance owner)
        {
            using PoolableList<WeaponSheet> plWeapons = PoolableList<WeaponSheet>.Pool();
            List<WeaponSheet> weapons = plWeapons.List;
            enemy.FillWeapons(level, weapons);
            foreach (WeaponSheet weapon in weapons)
            {
                InitWeapon(weapon, null, owner);
            }

            //equip weapon, with weapon mods, etc
            EquipWeapon(this.Weapons.SafeGet(0), abilities, modifiers);
        }

        public void Init(VehicleSheet vehicle, VehicleInstance instance, Abilities.Abilities abilities, Characteristics.Modifiers modifiers)
        {
            foreach (WeaponSheet weapon in vehicle.Weapons)
            {
                // Created with no character owner and then given the vehicle instance as owner.
                WeaponInstance inst = InitWeapon(weapon, null, null);
                inst?.SetOwner(instance);
            }

            this.EquipWeapon(this.Weapons.SafeGet(0), abilities, modifiers);
            CurrentSpecialAction = this.SpecialActions.SafeGet(0);
        }

        public void Restore(WeaponInstanceData[] weaponsData, bool isEnemy)
        {
            // Saved entries pair with weapons by index; on a mismatch only the shared prefix is
            // restored, e.g. 3 saved and 2 built restores indices 0 and 1.
            if (weaponsData.Length != this.Weapons.Count)
            {
                this.LogError($"{this.name} found {weaponsData.Length} weapons to restore but only {this.Weapons.Count} were instantiated!");
            }

            int amount = Mathf.Min(weaponsData.Length, this.Weapons.Count);

            for (int i = 0; i < amount; i++)
            {
                WeaponInstanceData data = weaponsData[i];
                this.Weapons[i].Restore(data);
            }
        }

        public void RestoreVehicle(WeaponInstanceData[] weaponsData)
        {
            for (int i = 0; i < weaponsData.Length; i++)
            {
                WeaponInstanceData data = weaponsData[i];
                // Every saved entry is tried; an index with no weapon is logged and skipped.
                WeaponInstance weapon = this.Weapons.SafeGetWithDefault(i);
                if (weapon.IsNull())
                {
                    this.LogError("Couldn't find weapon for sheet " + data.sheet + "!");
                    continue;
                }

                weapon.Restore(data);
            }
        }

        public void SetSpecialAction(SpecialActionProxy specialAction)
        {
            CurrentSpecialAction = specialAction;
        }

        public void FillSpecialActions(ListValue<SpecialActionProxy> specialActions)
        {
            specialActions.ReplaceIfNotIdentical(this.SpecialActions);
        }

        public void FillSpecialActions(List<SpecialActionProxy> specialActions)
        {
            specialActions.AddRangeNotNullNoDuplicate(this.SpecialActions);
            specialActions.AddRangeNotNullNoDuplicate(this.ForceAvailableActions);
        }

        public bool CanUseSpecialAction()
        {
            // At zero points only a forced action gets past this line, yet the regular list must
            // still be non-empty: 0 points, one forced action and no listed actions gives false.
            if (AttackActionPoints <= 0 && this.ForceAvailableActions.IsNullOrEmpty()) return false;
            return !this.SpecialActions.IsNullOrEmpty();
        }

        public bool CanUseSpecialAction(SpecialActionProxy action)
        {
            // A listed action needs at least one attack point; a forced one passes even at zero.
            if (AttackActionPoints > 0 && this.SpecialActions.Contains(action))
            {
                return true;
            }

            return this.ForceAvailableActions.Contains(action);
        }

        public void ForceAvailable(SpecialActionProxy specialAction)
        {
            this.ForceAvailableActions.AddNotNullNoDuplicate(specialAction);
        }

        public void OnUseAction(SpecialActionProxy specialAction)
        {
            // Using an action ends its forced availability; no attack points are spent here.
            this.ForceAvailableActions.Remove(specialAction);
            SpecialActionsPerformedThisTurn++;
        }

        internal void WeaponsNewTurn()
        {
            // Attack points are not reset here; SetActions sets them.
            AttacksPerformedThisTurn = 0;
            SpecialActionsPerformedThisTurn = 0;
            foreach (WeaponInstance weapon in this.Weapons)
            {
                weapon.NewTurn();
            }
        }

        public void SetWeapon(WeaponInstance weapon, Abilities.Abilities abilities, Characteristics.Modifiers modifiers)
        {
            EquipWeapon(weapon, abilities, modifiers);
            this.Log($"{name} set weapon: " + weapon?.name);
        }

        /// <summary>
        /// Adds an existing instance without InitWeapon, so it gets no owner or slot here and is
        /// not equipped.
        /// </summary>
        public void BossAddWeapon(WeaponInstance weapon)
        {
            this.Weapons.AddNotNullNoDuplicate(weapon);
        }

        public void BossSetWeapon(WeaponInstance weapon, Abilities.Abilities abilities, Characteristics.Modifiers modifiers)
        {
            EquipWeapon(weapon, abilities, modifiers);
            this.Log($"{name} switched weapon");
        }

        public void FillWeapons(List<WeaponInstance> weapons, EWeaponInstanceFilter filter)
        {
            foreach (WeaponInstance weapon in this.Weapons)
            {
                // Each Self filter acts like its plain counterpart here, and results are appended
                // to the caller's list without clearing it.
                switch (filter)
                {
                    case EWeaponInstanceFilter.All:
                    case EWeaponInstanceFilter.AllSelf:
                        weapons.Add(weapon);
                        break;
                    case EWeaponInstanceFilter.Equipped:
                    case EWeaponInstanceFilter.EquippedSelf:
                        if (!weapon.WasRemoved)
                        {
                            weapons.Add(weapon);
                        }
                        break;
                    case EWeaponInstanceFilter.Removed:
                    case EWeaponInstanceFilter.RemovedSelf:
                        if (weapon.WasRemoved)
                        {
                            weapons.Add(weapon);
                        }
                        break;
                }
            }
        }

        public void SetWeaponOnSlot(WeaponSheet weapon, string slotId, CharacterInstance owner)
        {
            // Only a weapon not yet removed counts as occupying the slot; after Remove it stays in
            // the list.
            WeaponInstance currentWeapon = GetWeaponOnSlot(slotId);
            bool weaponWasReplaced = false;
            if (currentWeapon != null)
            {
                currentWeapon.Remove();
                weaponWasReplaced = true;
            }

            InitWeapon(weapon, null, owner);
            // InitWeapon appends, so Last is the weapon just created.
            this.Weapons.Last().SetSlotId(slotId);

            //set was added
            if (!weaponWasReplaced)
            {
                // A removed weapon left on this slot also counts as a replacement: a slot emptied
                // by DeactivateWeapon with remove false and then filled marks the new weapon
                // WasAdded, while a slot never used leaves WasAdded untouched.
                foreach (WeaponInstance removedWeapon in this.Weapons)
                {
                    if(!removedWeapon.WasRemoved) continue;
                    if (!removedWeapon.SlotId.CompareIgnoreCase(slotId)) continue;
                    weaponWasReplaced = true;
                    break;
                }
            }

            if (weaponWasReplaced)
            {
                this.Weapons.Last().WasAdded = true;
            }
        }

        public WeaponInstance GetWeaponOnSlot(string slotId)
        {
            // Slot ids match ignoring case; the first matching live weapon in list order wins, or
            // null.
            return this.Weapons.Find(w => !w.WasRemoved && w.SlotId.CompareIgnoreCase(slotId));
        }

        public WeaponInstance GetRemovedWeaponOnSlot(string slotId)
        {
            return this.Weapons.Find(w => w.WasRemoved && w.SlotId.CompareIgnoreCase(slotId));
        }

        public bool TryGetFirstEmptySlot(List<string> slotIds, out string emptySlot)
        {
            foreach (string slotId in slotIds)
            {
                WeaponInstance weapon = GetWeaponOnSlot(slotId);
                if (weapon != null) continue;
                emptySlot = slotId;
                return true;
            }

            emptySlot = null;
            return false;
        }

        public void DeactivateWeapon(WeaponInstance weapon, bool remove)
        {
            // With remove false the instance stays listed and still appears under Removed filters;
            // with true it leaves the list, shifting the indices Restore uses.
            weapon.Remove();
            if (remove)
            {
                this.Weapons.Remove(weapon);
            }
        }

        public void SetActions(int actions)
        {
            AttackActionPoints = actions;
            // A new budget drops the bonus total from earlier AddBonusPoints calls.
            BonusActionPoints = 0;
        }

        public void ConsumeAttackPoint(int cost)
        {
            // Clamped at zero: 1 point with cost 3 leaves 0.
            AttackActionPoints = Mathf.Max(AttackActionPoints - cost, 0);
        }

        public void SetAttackPoint(int attackPoint)
        {
            AttackActionPoints = attackPoint;
        }

        public void AddBonusPoints(int bonus)
        {
            // Bonuses raise both the spendable points and a running total that consuming points
            // does not lower.
            AttackActionPoints += bonus;
            BonusActionPoints += bonus;
        }

        public bool CanAttack()
        {
            if (AttackActionPoints <= 0) return false;
            // Any weapon in the list counts, not only the equipped one.
            foreach (WeaponInstance weapon in this.Weapons)
            {
                if (weapon.CanFire()) return true;
            }

            return false;
        }

        public bool CanAttack(AttackContext attack, WeaponInstance equippedWeapon)
        {
            // Points are compared, not spent: 2 points against cost 2 passes, 1 fails.
            return attack != null
                   && AttackActionPoints >= attack.Cost
                   && equippedWeapon.IsNotNull()
                   && equippedWeapon.CanFire();
        }

        public void AfterPerformedAttack()
        {
            AttacksPerformedThisTurn++;
        }

        public IEnumerator PlayHit(EDirection direction, string attackerWeapon)
        {
            // The view's enumerator is returned unstarted, so the caller must run it.
            return _view.TakeDamage(GetHitAnimDirection(direction), attackerWeapon);
        }
        
        public IEnumerator PlayDeath(EDirection direction, string attackerWeapon)
        {
            return _view.Die(GetHitAnimDirection(direction), attackerWeapon);
        }

        public IEnumerator HideDead()
        {
            return _view.HideDead();
        }

        public IEnumerator PlayRevive()
        {
            return _view.Reviving();
        }

        public void LockDirectionForTakeDamage(bool toggle)
        {
            _lockDirectionForTakeDamage = toggle;
        }

        internal void ResetModule()
        {
            // Only the list is emptied; the weapon objects and EquippedWeapon stay as they are.
            this.Weapons.Clear();
        }

        private WeaponInstance InitWeapon(WeaponSheet weapon, WeaponMissionConfig config, CharacterInstance owner)
        {
            WeaponInstance inst = this.InstantiateAsPrefab(_weaponPrefab, transform);
            this.Weapons.Add(inst);
            inst.Init(weapon);
            inst.SetOwner(owner);
            if (config != null)
            {
                // Config values act only when set: ammo from 0 up overrides, magazines above 0 are
                // added, mods apply when present, and the slot is always copied.
                if (config.ammo >= 0) inst.SetAmmo(config.ammo);
                if (config.magazines > 0) inst.AddMagazines(config.magazines);
                if (!config.mods.IsNullOrEmpty()) inst.SetMods(config.mods);
                inst.SetSlotId(config.slot);
            }

            return inst;
        }

        internal void EquipWeapon(WeaponInstance weapon, Abilities.Abilities abilities, Characteristics.Modifiers modifiers)
        {
            //unapply modifiers
            if (EquippedWeapon?.Sheet != null)
            {
                EquippedWeapon.Sheet.SetupModifiers(modifiers, false);
            }

            EquippedWeapon = weapon;
            //set modifiers
            if (weapon?.Sheet != null)
            {
                weapon.Sheet.SetupModifiers(modifiers, true);
            }

            if (_view.IsNotNull())
            {
                _view.SetWeapon(weapon);
            }
        }

        private EDirection GetHitAnimDirection(EDirection direction)
        {
            if (!_lockDirectionForTakeDamage) return direction;
            return EDirection.Back;
        }
    }
}
