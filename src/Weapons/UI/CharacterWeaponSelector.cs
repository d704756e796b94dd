/*
 * Lists weapon instances from a shared list value as selector items, parents each item under the
 * layout root of its slot, and equips the picked weapon on the selected character. When filling is
 * on, every layout slot that no listed weapon uses also gets an empty item carrying only its slot
 * id. The base Selector drives spawning, selection and pooling; this class supplies the data
 * source, selection reference and pooler, then places and binds each spawned item.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Weapons.UI;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    public class CharacterWeaponSelector : Selector<WeaponInstance, WeaponInstanceSelectorItem>
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private WeaponInstanceReference _reference;
        [SerializeField] private WeaponInstanceList _availableSpecialActions;

        [SerializeField] private WeaponInstanceSelectorItemPooler _pooler;

        [SerializeField] private EquipWeapon _equipWeapon;
        [SerializeField] private WeaponSlotLayout _slotLayout;
        [SerializeField] private bool _fillEmptySlots = true;


        protected override Values.ListValue<WeaponInstance> DataSource => _availableSpecialActions;
        protected override Reference<WeaponInstance> SelectedItem => _reference;
        protected override Pooler<WeaponInstanceSelectorItem> Pooler => _pooler;

        /// <summary>
        /// The index returned by the slot lookup also picks the input action bound to the item; an
        /// item with no weapon looks up a null slot id.
        /// </summary>
        protected override void AdditionalSetup(SelectorItem<WeaponInstance> selector)
        {
            _slotLayout.TryGetSlotRoot(selector.Item?.SlotId, out RectTransform root, out int index);
            SetupSlot(selector, root);


            var action = _inputActions.SafeGetValue().SafeGetWithDefault(index);
            selector.SetAction(action);
        }

        protected override void AdditionalSpawns(bool toggle)
        {
            base.AdditionalSpawns(toggle);
            // Empty items are added only when spawning (toggle true) and only with filling on.
            if (!_fillEmptySlots || !toggle) return;

            // The pooled list starts with the layout's slot roots and removing each occupied slot
            // id leaves the free ones; e.g. roots A, B, C with weapons in A and C leave B, which
            // gets an empty item.
            using (_slotLayout.PoolRoots(out List<WeaponSlotLayout.WeaponSlotRoot> roots))
            {
                foreach (WeaponInstance element in DataSource.GetValue)
                {
                    string slotId = element.Safe()?.SlotId;

                    roots.RemoveKey(slotId);
                }

                foreach (WeaponSlotLayout.WeaponSlotRoot root in roots)
                {
                    WeaponInstanceSelectorItem selector = GetPoolItem();
                    // The slot id is set before Setup because the item has no weapon to take a
                    // slot from.
                    selector.SlotId = root.Key;
                    selector.Setup(this, null);

                    SetupSlot(selector, root.Value);
                }
            }
        }

        /// <summary>
        /// Null goes only through the base handling; a real weapon is then equipped on the
        /// character held by _selectedCharacter.
        /// </summary>
        protected override void OnSelected(WeaponInstance item)
        {
            base.OnSelected(item);
            if (item == null) return;

            _equipWeapon.Equip(_selectedCharacter.Object, item);
        }

        private RectTransform GetSlotRect(WeaponInstance element, out int index)
        {
            string slotId = element?.SlotId;
            _slotLayout.TryGetSlotRoot(slotId, out RectTransform rect, out index);
            return rect;
        }

        /// <summary>
        /// Without a slot root the item stays where it is; otherwise it is reparented and its local
        /// rect reset to the root.
        /// </summary>
        private void SetupSlot(SelectorItem<WeaponInstance> selector, RectTransform rect)
        {
            if (rect == null) return;

            selector.transform.SetParent(rect);
            selector.RectTransform.ResetLocalRect();
        }

        [System.Serializable]
        public class WeaponInstanceSelectorItemPooler : BehaviourPooler<WeaponInstanceSelectorItem>
        {
            public WeaponInstanceSelectorItemPooler(int count) : base(count)
            {
            }
        }
    }
}
