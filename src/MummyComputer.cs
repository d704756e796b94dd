/*
 * Puts a unit into a mummy form while the configured status is on it. On add, the unit gains a
 * modifier set, a separate one for assist units. Non-assist units also have all their weapons
 * deactivated and the configured slots filled with replacement weapons. On remove, the
 * replacements are taken out, the weapons they displaced are reactivated and all weapons are
 * activated again, with a valid equipped weapon ensured after either change. CanBeUsedInMummy lets
 * other code ask whether a weapon sheet fits this form.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "MummyComputer", menuName = "ValleLia/Statuses/MummyComputer")]
    public class MummyComputer : StatusComputer
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private EquipWeapon _equipWeapon;
        [SerializeField] private Status _status;
        [SerializeField] private Modifiers _modifiers;
        [SerializeField] private Modifiers _assistModifiers;
        [SerializeField] private WeaponSystem _forcedWeaponSystem;
        [SerializeField] private List<SlotReplacementConfig> _weapons;

        public Status Status => _status;
        public WeaponSystem ForcedWeaponSystem => _forcedWeaponSystem;

        /// <summary>
        /// A sheet qualifies if it belongs to the forced weapon system or is one of the replacement
        /// weapons. A null sheet never qualifies.
        /// </summary>
        public bool CanBeUsedInMummy(WeaponSheet sheet)
        {
            if (sheet.IsNull())
            {
                return false;
            }

            if (sheet.System == _forcedWeaponSystem)
            {
                return true;
            }

            foreach (SlotReplacementConfig config in _weapons)
            {
                if (config.weapon == sheet)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void Add(CharacterInstance unit, Status status)
        {
            Process(unit, status, true);
        }

        protected override void Remove(CharacterInstance unit, Status status)
        {
            Process(unit, status, false);
        }

        private void Process(CharacterInstance unit, Status status, bool toggle)
        {
            if (status == _status)
            {
                SetModifiers(unit, toggle);
                SetWeapons(unit, toggle);
            }
        }

        private void SetModifiers(CharacterInstance unit, bool toggle)
        {
            // IsAssist is evaluated on both add and remove to pick which of the two sets is
            // applied or taken off.
            Modifiers modifier = _playerParty.IsAssist(unit) ? _assistModifiers : _modifiers;
            unit.AddModifiers(modifier, toggle);
        }

        private void SetWeapons(CharacterInstance unit, bool toggle)
        {
            // Assist units keep their weapons; only their modifiers change.
            if (_playerParty.IsAssist(unit))
            {
                return;
            }
            
            // Deactivating everything first means only the replacement weapons are active once the
            // slots are filled.
            if(toggle)
                unit.ActivateAllWeapons(false);

            foreach (SlotReplacementConfig config in _weapons)
            {
                if (toggle)
                {
                    Add(unit, config);
                }
                else
                {
                    Remove(unit, config);
                }
            }

            // Reactivation comes after every replacement has been removed and its displaced weapon
            // restored.
            if (!toggle)
            {
                unit.ActivateAllWeapons();
            }
            
            // Runs on both add and remove, so the unit ends up with a valid weapon equipped after
            // the swap in either direction.
            _equipWeapon.EnsureValidWeaponEquipped(unit);
        }

        private void Add(CharacterInstance unit, SlotReplacementConfig config)
        {
            _equipWeapon.SetWeaponOnSlot(unit, config.weapon, config.slotId);
        }

        /// <summary>
        /// Undoes one slot replacement. The displaced weapon is looked up before the slot's current
        /// weapon is removed, and it is reactivated only if there was one.
        /// </summary>
        private void Remove(CharacterInstance unit, SlotReplacementConfig config)
        {
            WeaponInstance removedWeapon = unit.GetRemovedWeaponOnSlot(config.slotId);
            
            if(unit.TryGetWeaponOnSlot(config.slotId, out WeaponInstance weapon))
                unit.RemoveWeapon(weapon);
            
            if(removedWeapon.IsNull())
                return;

            removedWeapon.Reactivate();
        }

 

        /// <summary>
        /// Inspector entry naming a slot id and the weapon sheet placed into that slot while the
        /// status lasts.
        /// </summary>
        [System.Serializable]
        private class SlotReplacementConfig
        {
            public string slotId;
            public WeaponSheet weapon;
        }
    }
}
