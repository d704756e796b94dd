/*
 * While the nanoshroud status is on a unit, each of its own weapons gains the configured list of
 * abilities, which are taken away again on removal. Add and Remove share Process and differ only
 * in the toggle passed to AddAbilities. Other statuses do nothing.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "MarcoSalvoComputer", menuName = "ValleLia/Statuses/MarcoSalvoComputer")]
    internal class NanoshroudComputer : StatusComputer
    {
        [SerializeField] private Status _nanoShroud;
        [SerializeField] private List<Ability> _abilities;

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
            if (status == _nanoShroud)
            {
                // Only AllSelf weapons are changed; the pooled list is valid only inside this
                // using block.
                using (unit.PoolWeapons(Characters.EWeaponInstanceFilter.AllSelf, out List<WeaponInstance> weapons))
                {
                    foreach (WeaponInstance weapon in weapons)
                    {
                        weapon.AddAbilities(_abilities, toggle);
                    }
                }
            }
        }
    }
}
