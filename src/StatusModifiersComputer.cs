/*
 * Table-driven computer in which each entry links a status to a modifier set and chooses whether
 * it lands on the unit or on each of the unit's own weapons. On add or remove, every entry whose
 * status matches is applied with the same toggle.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "StatusModifiersComputer", menuName = "ValleLia/Statuses/StatusModifiersComputer")]
    internal class StatusModifiersComputer : StatusComputer
    {
        [SerializeField] private List<SEntry> _entries;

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
            // All entries are scanned without stopping at the first match, so several entries for
            // one status all take effect. A status with no entry does nothing.
            foreach (SEntry entry in _entries)
            {
                if (status == entry.status)
                {
                    SetUp(unit, entry, toggle);
                }
            }
        }

        private void SetUp(CharacterInstance unit, SEntry entry, bool toggle)
        {
            // Any target other than Unit, which in this enum means Weapons, applies the modifiers
            // to each AllSelf weapon instead.
            if (entry.target.Equals(ETarget.Unit))
            {
                unit.AddModifiers(entry.modifiers, toggle);
            }
            else
            {
                using (unit.PoolWeapons(Characters.EWeaponInstanceFilter.AllSelf, out List<WeaponInstance> weapons))
                {
                    foreach (WeaponInstance weapon in weapons)
                    {
                        weapon.AddModifiers(entry.modifiers, toggle);
                    }
                }
            }
        }

        [System.Serializable]
        private struct SEntry
        {
            public Status status;
            public Modifiers modifiers;
            public ETarget target;
        }

        /// <summary>
        /// Chooses where an entry's modifiers go: onto the unit itself or onto each of its own
        /// weapons.
        /// </summary>
        public enum ETarget
        {
            Unit,
            Weapons,
        }
    }
}
