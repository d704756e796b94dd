using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    /// <summary>
    /// Every weapon sheet, to find again by id the weapons a save or a preview names.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponsTable", menuName = "ValleLia/TacticMap/Weapons/WeaponsTable")]
    public class WeaponsTable : RentetorScriptableObject
    {
        /// <summary>
        /// One weapon of the table.
        /// </summary>
        [Serializable]
        public class Entry
        {
            [SerializeField] private WeaponSheet _sheet;

            public WeaponSheet Sheet => _sheet;
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// The entry of the weapon with the id, or null.
        /// </summary>
        public Entry GetWeapon(string uniqueId)
        {
            foreach (var entry in _entries)
            {
                if (entry.Sheet != null && entry.Sheet.UniqueId == uniqueId)
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// The weapon with the id, or null.
        /// </summary>
        public WeaponSheet GetWeaponImmediate(string uniqueId) => GetWeapon(uniqueId)?.Sheet;
    }
}
