using System.Collections.Generic;
using Rentetor.Tools.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.Vehicles
{
    /// <summary>
    /// A vehicle: the prefix of its animation tables and the suffix its occupant's animations take inside it (none
    /// for a vehicle drawn whole), its height in elevation steps, its icon, the abilities it gives, its weapons and
    /// the base value of its characteristics (fuel, armour...). The asset name is its id.
    /// </summary>
    [CreateAssetMenu(fileName = "VehicleSheet", menuName = "ValleLia/Vehicles/VehicleSheet")]
    public class VehicleSheet : RentetorScriptableObject
    {
        [SerializeField] private string _prefix;
        [SerializeField] private string _suffix;
        [SerializeField] private int _height = 1;
        [SerializeField] private AssetReferenceAtlasedSprite _iconRef = new AssetReferenceAtlasedSprite();
        [SerializeField] private AbilitiesSheet _abilities;
        [SerializeField] private List<WeaponSheet> _weapons = new List<WeaponSheet>();
        [SerializeField] private SerializedDictionary<Characteristic, int> _characteristics =
            new SerializedDictionary<Characteristic, int>();

        public string UniqueId => name;

        /// <summary>
        /// The asset name up to its first dot.
        /// </summary>
        public string DisplayName => name.Split('.')[0];

        public string Prefix => _prefix;

        public string Suffix => _suffix;

        public int Height => _height;

        public AssetReferenceAtlasedSprite IconRef => _iconRef;

        public AbilitiesSheet Abilities => _abilities;

        public List<WeaponSheet> Weapons => _weapons;

        /// <summary>
        /// The sheet's base value of the characteristic (0 when it gives none) with the modifiers applied.
        /// </summary>
        public int GetValue(Characteristic characteristic, Modifiers modifiers = null)
        {
            _characteristics.TryGetValue(characteristic, out int value);
            return modifiers == null ? value : modifiers.GetModifiedValue(characteristic, value);
        }
    }
}
