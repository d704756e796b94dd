using System;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons.UI
{
    /// <summary>
    /// Where a weapon selector places the weapon of each slot: one root per slot id, in slot order.
    /// </summary>
    [AddComponentMenu("ValleLia/Weapons/UI/WeaponSlotLayout")]
    public class WeaponSlotLayout : MonoBehaviour
    {
        /// <summary>
        /// The root (Value) of one slot (Key, the slot id).
        /// </summary>
        [Serializable]
        public class WeaponSlotRoot : Pair<string, RectTransform>
        {
        }

        [SerializeField] private List<WeaponSlotRoot> _roots = new List<WeaponSlotRoot>();

        /// <summary>
        /// The root of the slot and its index in the layout; false, with a null root and the index -1, for an id
        /// the layout does not know.
        /// </summary>
        public bool TryGetSlotRoot(string slotId, out RectTransform root, out int index)
        {
            for (int i = 0; i < _roots.Count; i++)
            {
                if (!string.IsNullOrEmpty(slotId) && _roots[i].Key == slotId)
                {
                    root = _roots[i].Value;
                    index = i;
                    return true;
                }
            }
            root = null;
            index = -1;
            return false;
        }

        /// <summary>
        /// Every slot root, in a pooled list that the caller disposes.
        /// </summary>
        public PoolableList<WeaponSlotRoot> PoolRoots(out List<WeaponSlotRoot> roots) => PoolableList<WeaponSlotRoot>.Pool(_roots, out roots);
    }
}
