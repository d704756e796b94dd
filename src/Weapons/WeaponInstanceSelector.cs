/*
 * Selector that lists the weapon instances from the assigned list, stores the chosen one in a
 * weapon instance reference, and takes its item views from a serialized pooler.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    public class WeaponInstanceSelector : Selector<WeaponInstance, WeaponInstanceSelectorItem>
    {
        [System.Serializable]
        public class WeaponInstanceSelectorItemPooler : BehaviourPooler<WeaponInstanceSelectorItem>
        {
            public WeaponInstanceSelectorItemPooler(int count) : base(count)
            {}
        }

        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private WeaponInstanceReference _reference;
        [SerializeField] private WeaponInstanceList _availableSpecialActions;
        [SerializeField] private WeaponInstanceSelectorItemPooler _pooler = default;
        [SerializeField] private EquipWeapon _equipWeapon;

        protected override Values.ListValue<WeaponInstance> DataSource => _availableSpecialActions;
        protected override Reference<WeaponInstance> SelectedItem => _reference;
        protected override Pooler<WeaponInstanceSelectorItem> Pooler => _pooler;

        /// <summary>
        /// After the base selection handling, a non-null selection is equipped on the character
        /// held by the selected character reference. A null selection equips nothing.
        /// </summary>
        protected override void OnSelected(WeaponInstance item)
        {
            base.OnSelected(item);
            if (item != null)
                _equipWeapon.Equip(_selectedCharacter.Object, item);
        }
    }
}
