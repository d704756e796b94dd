using System.Collections.Generic;
using Rentetor.Tools.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons
{
    /// <summary>
    /// A weapon: its system, the area its attacks cover, its abilities, the modifiers it gives its holder while
    /// equipped, the base value of its characteristics (damage, hits per attack, range...) and the names its
    /// animations are built from. The asset name is its id.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponSheet", menuName = "ValleLia/Weapons/WeaponSheet")]
    public class WeaponSheet : RentetorScriptableObject
    {
        [SerializeField] private WeaponSystem _system;
        [SerializeField] private AoEPatron _aoe;
        [SerializeField] private List<Ability> _abilities = new List<Ability>();
        [SerializeField] private Modifiers _equippedModifiers = new Modifiers();
        [SerializeField] private SerializedDictionary<Characteristic, int> _characteristics =
            new SerializedDictionary<Characteristic, int>();

        [Header("Animations")]
        [Tooltip("Put before the equipped suffix to name the weapon's animation table (a variant of the system's).")]
        [SerializeField] private string _variantPrefix;
        [Tooltip("Appended to the holder's animations while the weapon is equipped.")]
        [SerializeField] private string _equippedWeaponSystemSuffix;
        [Tooltip("Appended to the target's hit and death animations when the weapon hits it.")]
        [SerializeField] private string _attackerWeaponSystemSuffix;

        public string UniqueId => name;

        /// <summary>
        /// The asset name up to its first dot.
        /// </summary>
        public string DisplayName => name.Split('.')[0];

        public WeaponSystem System => _system;

        public AoEPatron Aoe => _aoe;

        public string VariantPrefix => _variantPrefix;

        public string EquippedWeaponSystemSuffix => _equippedWeaponSystemSuffix;

        public string AttackerWeaponSystemSuffix => _attackerWeaponSystemSuffix;

        /// <summary>
        /// The sheet's base value of the characteristic (0 when it gives none) with the modifiers applied.
        /// </summary>
        public int GetValue(Characteristic characteristic, Modifiers modifiers = null)
        {
            _characteristics.TryGetValue(characteristic, out int value);
            return modifiers == null ? value : modifiers.GetModifiedValue(characteristic, value);
        }

        public void FillAbilities(ICollection<Ability> abilities)
        {
            foreach (var ability in _abilities)
            {
                abilities.Add(ability);
            }
        }

        public bool HasAbility(Ability ability) => ability != null && _abilities.Contains(ability);

        public bool HasAnyAbility(List<Ability> abilities)
        {
            foreach (var ability in abilities)
            {
                if (HasAbility(ability))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the weapon's system is one of the systems.
        /// </summary>
        public bool MatchWeaponSystem(List<WeaponSystem> systems) => _system != null && systems != null && systems.Contains(_system);

        /// <summary>
        /// Gives the holder's modifiers the weapon's (toggle true, on equip) or takes them back (toggle false).
        /// </summary>
        public void SetupModifiers(IModifiers modifiers, bool toggle)
        {
            if (toggle)
            {
                modifiers.Add(_equippedModifiers);
            }
            else
            {
                modifiers.Remove(_equippedModifiers);
            }
        }
    }
}
