using System.Collections.Generic;

namespace Rentetor.ValleLia.Weapons.UI
{
    public static class WeaponSlotRootListExtensions
    {
        /// <summary>
        /// Removes the roots of the slot id; a null or unknown id removes nothing.
        /// </summary>
        public static void RemoveKey(this List<WeaponSlotLayout.WeaponSlotRoot> roots, string slotId)
        {
            roots.RemoveAll(root => root.Key == slotId && slotId != null);
        }
    }
}
