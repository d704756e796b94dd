/*
 * Holds the runtime state of one equipped weapon: ammo, spare magazines, cooldown,
 * consecutive-shot streak, removal flag, and temporary modifiers, abilities and AoE overrides.
 * Values are read from the weapon sheet through a shared Modifiers set. When a character owner
 * exists, the owner computes them instead. Firing spends ammo before the visual coroutine runs,
 * and each turn's NewTurn moves the streak and cooldown forward. Most state changes invoke a
 * registered update callback so that views can refresh. It also owns an Addressables instantiate
 * handle and releases it when replaced or when the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Weapons;
using Rentetor.ValleLia.WeaponMods;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/TacticMap/Characters/WeaponInstance")]
    public class WeaponInstance : MonoBehaviour, ISelectable, IUpdateable<Action>
    {
        #region INSPECTOR

        [SerializeField, EasyLocalize] private Characteristic _startingAmmo;
        [SerializeField, EasyLocalize] private Characteristic _ammoPerAttack;
        /// <summary>
        /// Supplies the status that marks a mummified owner and decides which sheets may still fire
        /// under it.
        /// </summary>
        [SerializeField] private MummyComputer _mummyComputer;

        #endregion

        #region PROPERTIES
        /// <summary>
        /// Lazily created so that reading them never returns null; the TryFill methods read the
        /// backing fields instead and treat null as empty.
        /// </summary>
        List<WeaponModSheet> WeaponMods => _weaponMods ??= new List<WeaponModSheet>();
        List<Abilities.Ability> AdditionnalAbilities => _additionnalAbilities ??= new List<Abilities.Ability>();
        Modifiers Modifiers => _modifiers ??= new Modifiers();
        AoEPatron OverridenAoePatron { get; set; }
        public int CurrentAmmo { get; set; }
        public int AmmoPerAttack => GetValueWithModifiers(_ammoPerAttack);
        public bool DelayedCooldown { get; private set; }
        public int Cooldown { get; private set; }
        public bool FiredThisTurn { get; private set; }
        public int ConsecutiveShots { get; private set; }
        public WeaponSheet Sheet => _sheet;
        /// <summary>
        /// A non-null override replaces the sheet's AoE pattern until it is set back to null.
        /// </summary>
        public AoEPatron Aoe => OverridenAoePatron.IsNotNull() ? OverridenAoePatron : _sheet.Aoe;
        public string SlotId { get; private set; }
        public bool WasRemoved { get; private set; }
        public CharacterInstance Owner { get; private set; }
        public VehicleInstance VehicleOwner { get; private set; }
        public bool WasAdded { get; set; }
        public bool ForceCanFire { get; set; }
        #endregion

        #region FIELDS
        // Don't serialize weapons, they should keep a reference to the sheet.
        WeaponSheet _sheet;
        /// <summary>
        /// Spare magazines waiting to be emptied into CurrentAmmo by Reload.
        /// </summary>
        int _magazinesCount;
        List<WeaponModSheet> _weaponMods;
        List<Abilities.Ability> _additionnalAbilities;
        Modifiers _modifiers;
        /// <summary>
        /// Null means no override. An empty list is still an override, one that covers no nodes.
        /// </summary>
        List<Pathfinding.Node> _overrideAoE;

        Action _onUpdatedCallback;

        AsyncOperationHandle<GameObject> _prefabInstantiateOperation;
        /// <summary>
        /// Tracks whether the handle field holds a live operation, since a struct handle cannot be
        /// null.
        /// </summary>
        bool _hasPrefabInstantiateOperation;
        #endregion
        #region LIFECYCLE
        void OnDestroy()
        {
            ReleaseWeaponPrefabInstantiateOperation();
        }

        /// <summary>
        /// Any previously held instance is released before the new handle is stored, so only one
        /// operation is owned at a time.
        /// </summary>
        public void SetPrefabInstantiateOperation(AsyncOperationHandle<GameObject> asyncOperationHandle)
        {
            ReleaseWeaponPrefabInstantiateOperation();

            _prefabInstantiateOperation = asyncOperationHandle;
            _hasPrefabInstantiateOperation = true;
        }
        #endregion

        /// <summary>
        /// The AoE override is cleared and the sheet set before the starting ammo is computed,
        /// because GetValue returns 0 while no sheet is assigned.
        /// </summary>
        public void Init(WeaponSheet weaponSheet)
        {
            ResetOverrideAoE();

            _sheet = weaponSheet;
            CurrentAmmo = GetValueWithModifiers(_startingAmmo);
            SetName();

            CallUpdateCallback();
        }

        public void SetSlotId(string slotId)
        {
            SlotId = slotId;
        }

        /// <summary>
        /// Renames the GameObject because the name shown by ToString starts with the owner's
        /// display name.
        /// </summary>
        public void SetOwner(CharacterInstance owner)
        {
            Owner = owner;
            SetName();
        }

        public void SetOwner(VehicleInstance owner)
        {
            VehicleOwner = owner;
        }

        /// <summary>
        /// Replaces the current mods with a copy of the given entries rather than keeping the
        /// caller's list.
        /// </summary>
        public void SetMods(List<WeaponModSheet> mods)
        {
            List<WeaponModSheet> currentMods = WeaponMods;
            currentMods.Clear();
            currentMods.AddRange(mods);
            CallUpdateCallback();
        }

        /// <summary>
        /// Overwrites the turn state with saved values. The spare magazine count is not among them.
        /// </summary>
        public void Restore(WeaponInstanceData data)
        {
            CurrentAmmo = data.ammo;
            ConsecutiveShots = data.consecutiveShots;
            Cooldown = data.cooldown;
            DelayedCooldown = data.delayedCooldown;
            FiredThisTurn = data.firedThisTurn;
            WasRemoved = data.removed;
            SlotId = data.slot;
        }

        /// Use to temporarly apply extra modifiers
        public void AddModifiers(Modifiers modifiers, bool toggle)
        {
            // Removing works only when the same Modifiers object that was added is passed back
            // with toggle false.
            if (toggle)
                Modifiers.Add(modifiers);
            else
                Modifiers.Remove(modifiers);
        }
        
        public void AddModifiers(RuntimeModifier modifiers, bool toggle = true)
        {
            if (toggle)
                Modifiers.Add(modifiers);
            else
                Modifiers.Remove(modifiers);
        }

        public void ClearCharacteristicModifiers()
        {
            Modifiers.Clear();
        }

        /// <summary>
        /// Abilities from the sheet are checked first, then abilities added at runtime.
        /// </summary>
        public bool HasAbility(Abilities.Ability ability)
        {
            if (Sheet.IsNotNull() && Sheet.HasAbility(ability))
                return true;

            return AdditionnalAbilities.Contains(ability);
        }

        public bool HasAnyAbility(List<Abilities.Ability> abilities)
        {
            if (Sheet.IsNotNull() && Sheet.HasAnyAbility(abilities))
                return true;

            return AdditionnalAbilities.ContainsAny(abilities);
        }

        public void AddAbilities(List<Abilities.Ability> abilities, bool toggle)
        {
            if (toggle)
                AdditionnalAbilities.AddRange(abilities);
            else
                AdditionnalAbilities.RemoveRange(abilities);
        }

        /// <summary>
        /// Returns false and leaves the list untouched when no mods are set; otherwise appends
        /// without clearing what the caller already had.
        /// </summary>
        public bool TryFillMods(List<WeaponModSheet> mods)
        {
            if (_weaponMods.IsNullOrEmpty())
                return false;
            mods.AddRange(_weaponMods);
            return true;
        }

        public bool TryFillAdditionnalAbilities(List<Abilities.Ability> abilities)
        {
            if (_additionnalAbilities.IsNullOrEmpty())
                return false;
            abilities.AddRange(_additionnalAbilities);
            return true;
        }

        public bool TryFillAdditionnalAbilities(HashSet<Abilities.Ability> abilities)
        {
            if (_additionnalAbilities.IsNullOrEmpty())
                return false;
            abilities.AddRange(_additionnalAbilities);
            return true;
        }

        /// <summary>
        /// With a character owner, the owner computes the value, so owner-side modifiers can apply.
        /// Otherwise only the sheet and this weapon's own modifiers count.
        /// </summary>
        public int GetValueWithModifiers(Characteristic characteristic)
        {
            if (Owner != null)
                return Owner.GetWeaponValue(characteristic, this);
            return GetValue(characteristic, null);
        }

        /// <summary>
        /// Extra modifiers are pushed into the shared set for a single sheet lookup, then removed
        /// again so they do not persist.
        /// </summary>
        public int GetValue(Characteristic characteristic, Modifiers modifiers = null)
        {
            if (_sheet.SafeIsUnityNull() || characteristic == null)
                return 0;

            if(modifiers != null)
                Modifiers.Add(modifiers);

            int value = _sheet.GetValue(characteristic, Modifiers);

            if (modifiers != null)
                Modifiers.Remove(modifiers);

            return value;
        }
        
        /// <summary>
        /// Checks in order: the force flag overrides everything, then a mummified owner whose sheet
        /// is not allowed, then cooldown, then removal. A weapon needing zero or negative ammo per
        /// attack can always fire past those checks.
        /// </summary>
        public bool CanFire()
        {
            if (ForceCanFire)
                return true;

            if (Owner != null && Owner.HasStatus(_mummyComputer.Status) && !_mummyComputer.CanBeUsedInMummy(_sheet))
                return false;

            if (Cooldown > 0)
                return false;

            if (WasRemoved)
                return false;
            
            int ammoNeeded = AmmoPerAttack;

            if (ammoNeeded <= 0)
                return true;

            return CurrentAmmo >= ammoNeeded;
        }

        public IEnumerator Fire(SProjectile projectile)
        {
            // Only real, ammo-consuming shots count: preview shots neither extend the streak nor
            // spend ammo. Ammo is spent before the projectile animation plays.
            if (projectile.applyDamage && projectile.consumeAmmo)
            {
                ConsecutiveShots++;
                FiredThisTurn = true;
                int ammoPerAttack = AmmoPerAttack;
                if (ammoPerAttack > 0)
                    CurrentAmmo -= ammoPerAttack;
            }

            yield return ProjectilePlayer.FireProjectile(projectile);

            CallUpdateCallback();
        }

        /// <summary>
        /// Example: SetCooldown(2) makes the first NewTurn only clear the delay flag; the second
        /// lowers Cooldown to 1, the third to 0.
        /// </summary>
        public void SetCooldown(int duration)
        {
            Cooldown = duration;
            DelayedCooldown = true;
            // DelayedCooldown is used because units earn one AP at the beginning of their turn, so become actionable at their second turn.
            CallUpdateCallback();
        }

        public void SetAmmo(int ammo)
        {
            CurrentAmmo = ammo;
            CallUpdateCallback();
        }

        public void AddMagazines(int magazines)
        {
            _magazinesCount += magazines;
            CallUpdateCallback();
        }

        /// <summary>
        /// Reload will fill the current ammo with the maganize count, up to the ammo stat.
        /// </summary>
        public void Reload(int magazineSize, int maxAmmo)
        {
            // Example: 2 magazines of size 5 with 3 ammo and max 10 give 13, clamped to 10. Ammo
            // beyond the cap is lost, because the magazine count is reset to zero either way.
            for (int i = 0; i < _magazinesCount; i++)
            {
                CurrentAmmo += magazineSize;
            }

            CurrentAmmo = Mathf.Min(CurrentAmmo, maxAmmo);
            _magazinesCount = 0;
            CallUpdateCallback();
        }

        public void OverrideAoePatron(AoEPatron patron)
        {
            OverridenAoePatron = patron;
        }
        
        public void SetOverrideAoE(List<Pathfinding.Node> nodes)
        {
            _overrideAoE = nodes;
        }
        
        /// REMINDER => This is to be used in Abilty
        public void ResetOverrideAoE()
        {
            _overrideAoE = null;
        }

        /// <summary>
        /// Returns true for an empty override too, so callers can tell an empty area from no
        /// override at all.
        /// </summary>
        public bool TryFillOverrideAoE(List<Pathfinding.Node> nodes)
        {
            if (_overrideAoE == null) return false;

            nodes.AddRange(_overrideAoE);
            return true;
        }

        #region ACTION SEQUENCE API

        public void Remove()
        {
            WasRemoved = true;
        }

        public void Reactivate()
        {
            WasRemoved = false;
        }

        /// <summary>
        /// With no delay, the next NewTurn brings Cooldown from 1 to 0, so the weapon is usable
        /// again next turn.
        /// </summary>
        public void LockUntilNewTurn()
        {
            Cooldown = 1;
            DelayedCooldown = false;
            CallUpdateCallback();
        }

        #endregion

        /// <summary>
        /// The streak check reads FiredThisTurn before clearing it, so it must run before the next
        /// turn's shots set it again.
        /// </summary>
        public void NewTurn()
        {
            TryResetConsecutiveShots();
            TryDecreaseCooldown();
            CallUpdateCallback();
        }

        public void SetName()
        {
            name = ToString();
        }

        public override string ToString()
        {
            // Reads the sheet's display name, so calling this before Init with a null sheet fails.
            return $"{Owner?.DisplayName} {DisplayName} Ammo: {CurrentAmmo}/{GetValueWithModifiers(_startingAmmo)} Cooldown: {Cooldown} Removed: {WasRemoved}";
        }

        private void ReleaseWeaponPrefabInstantiateOperation()
        {
            if (_hasPrefabInstantiateOperation)
            {
                Addressables.ReleaseInstance(_prefabInstantiateOperation);
                _hasPrefabInstantiateOperation = false;
            }
        }

        void TryResetConsecutiveShots()
        {
            // A turn that ended without a shot breaks the consecutive-shot streak.
            if (!FiredThisTurn)
                ConsecutiveShots = 0;

            FiredThisTurn = false;
        }

        void TryDecreaseCooldown()
        {
            if (DelayedCooldown)
                DelayedCooldown = false;
            else
                Cooldown = System.Math.Max(0, Cooldown - 1);
        }

        #region ISELECTABLE
        public string DisplayName => _sheet.DisplayName;
        public Sprite Sprite => null;
        #endregion

        #region IUPDATABLE
        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            if (toggle)
                _onUpdatedCallback += callback;
            else
                _onUpdatedCallback -= callback;
        }

        public void CallUpdateCallback()
        {
            _onUpdatedCallback?.Invoke();
        }
        #endregion
    }
}
