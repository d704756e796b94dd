using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    /// <summary>
    /// The weapon slots of a unit, in order, and the weapon systems each slot takes; a slot that lists no system
    /// takes any.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponSlotsConstraints", menuName = "ValleLia/TacticMap/Weapons/WeaponSlotsConstraints")]
    public class WeaponSlotsConstraints : RentetorScriptableObject
    {
        /// <summary>
        /// One slot: its id and the systems it takes.
        /// </summary>
        [Serializable]
        public class Slot
        {
            [SerializeField] private string _id;
            [SerializeField] private List<WeaponSystem> _systems = new List<WeaponSystem>();

            public string Id => _id;

            public bool Accepts(WeaponSystem system) => _systems.Count == 0 || _systems.Contains(system);
        }

        [SerializeField] private List<Slot> _slots = new List<Slot>();

        public int SlotsCount => _slots.Count;

        public string SlotId(int index) => _slots[index].Id;

        /// <summary>
        /// Adds, in slot order, the ids of the slots that take the system.
        /// </summary>
        public void FillValidSlots(WeaponSystem system, List<string> slots)
        {
            foreach (var slot in _slots)
            {
                if (slot.Accepts(system))
                {
                    slots.Add(slot.Id);
                }
            }
        }

        /// <summary>
        /// Whether the slot exists and takes the system.
        /// </summary>
        public bool IsValidSlot(WeaponSystem system, string slotId)
        {
            foreach (var slot in _slots)
            {
                if (slot.Id == slotId)
                {
                    return slot.Accepts(system);
                }
            }
            return false;
        }
    }
}
