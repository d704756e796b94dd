using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons
{
    /// <summary>
    /// A kind of weapon (gun, knife, grenade launcher...): the key of the rules, animations, slots and icons that
    /// depend on the kind of weapon a unit holds. The asset name is its id.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponSystem", menuName = "ValleLia/Weapons/WeaponSystem")]
    public class WeaponSystem : RentetorScriptableObject, IContextualizable
    {
        public string UniqueId => name;

        /// <summary>
        /// The asset name up to its first dot.
        /// </summary>
        public string DisplayName => name.Split('.')[0];
    }
}
