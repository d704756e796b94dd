/*
 * While the configured bootup status is on a unit, each of that unit's own weapons carries a
 * modifier set, which is taken off again when the status is removed. Add and Remove both go
 * through Process and differ only in the toggle passed to AddModifiers, so the same loop adds or
 * subtracts the modifiers. Other statuses pass through with no effect.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "BootupComputer", menuName = "ValleLia/Statuses/BootupComputer")]
    public class BootupComputer : StatusComputer
    {
        [SerializeField] private Status _bootup;
        [SerializeField] private Modifiers _weaponModifiers;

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
            if (status == _bootup)
            {
                // Only AllSelf weapons are touched; the disposable from PoolWeapons is disposed
                // when the block ends, so the list must not be kept past it.
                using (unit.PoolWeapons(Characters.EWeaponInstanceFilter.AllSelf, out List<WeaponInstance> weapons))
                {
                    foreach (WeaponInstance weapon in weapons)
                    {
                        weapon.AddModifiers(_weaponModifiers, toggle);
                    }
                }
            }
        }
    }
}
