/*
 * Selector item for one weapon instance that stays selectable only while the weapon's owner can
 * equip it and pay its fuel attack cost. Each update copies the slot id and refreshes the optional
 * UI. It also moves its update callback to the weapon's current owner, so changes to that owner
 * re-evaluate selectability.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools.GUI;
using System;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    public class WeaponInstanceSelectorItem : SelectorItem<WeaponInstance>
    {
        [SerializeField] private WeaponInstanceUi _ui;
        [SerializeField] private Characteristic _fuelAttackCost;
        [SerializeField] private EquipWeapon _equipWeapon;

        private Action _onOwnerUpdateCallback;
        /// <summary>
        /// Cached so that one delegate object serves both the register and unregister calls,
        /// instead of a new one being made on each update.
        /// </summary>
        private Action OnOwnerUpdateCallback => _onOwnerUpdateCallback ?? (_onOwnerUpdateCallback = OnOwnerUpdate);
        private CharacterInstance _registeredOwner;

        public string SlotId { get; internal set; }

        protected override bool CheckCanBeSelected()
        {
            return base.CheckCanBeSelected() && _item.OwnerCanEquip(_equipWeapon) && _item.OwnerCanFire(_fuelAttackCost);
        }

        protected override void OnUpdated()
        {
            var weapon = _item.Safe();
            SlotId = weapon?.SlotId;
            var owner = weapon?.Owner.Safe();

            if (_ui != null)
                _ui.SetInstance(weapon);

            if (_registeredOwner != owner)
            {
                _registeredOwner?.RegisterUpdateCallback(OnOwnerUpdateCallback, false);
                _registeredOwner = owner;
                _registeredOwner?.RegisterUpdateCallback(OnOwnerUpdateCallback, true);
            }
        }

        private void OnOwnerUpdate()
        {
            SetCanBeSelected();
        }
    }
}
