/*
 * While the configured salvo status is on a unit, each of that unit's own weapons carries a
 * modifier set, which is taken off again when the status is removed. Add and Remove both go
 * through Process and differ only in the toggle passed to AddModifiers. Any other status is
 * ignored.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "MarcoSalvoComputer", menuName = "ValleLia/Statuses/MarcoSalvoComputer")]
    internal class MarcoSalvoComputer : StatusComputer
    {
        [SerializeField] private Status _marcoSalvo;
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
            if (status == _marcoSalvo)
            {
                // Only AllSelf weapons are changed; the pooled list is valid only inside this
                // using block.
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
