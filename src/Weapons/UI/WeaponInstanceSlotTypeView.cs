/*
 * Sets a bool target to whether a weapon's slot id matches _id, ignoring case. With no weapon the
 * slot id comes from a selector item, looked up on a parent when not assigned, so empty slots
 * still report their slot. Without a weapon or selector item the target is false.
 */
using System.Collections.Generic;
using Rentetor.Extensions.StringExt;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceSlotTypeView : WeaponInstanceUiElement
    {
        [SerializeField] private WeaponInstanceSelectorItem _selectorItem;
        [SerializeField] private WeaponSlotsConstraints _constraints;
        [SerializeField] private string _id;
        [SerializeField] private BoolTarget _target;

        /// <summary>
        /// Yields the empty id, then every slot id of the constraints when they are assigned.
        /// </summary>
        private IEnumerable<string> GetIds()
        {
            yield return string.Empty;

            if (_constraints)
                for (int i = 0, length = _constraints.SlotsCount; i < length; i++)
                    yield return _constraints.SlotId(i);
        }

        protected override void SetUp(WeaponInstance instance)
        {
            if (instance == null)
            {
                // The lookup writes into _selectorItem, so the parent search runs only until one
                // is found.
                if (_selectorItem.IsNull() && !this.TryGetComponentInParent(false, out _selectorItem))
                {
                    _target.SafeSetValue(false);
                    return;
                }

                _target.SafeSetValue(_selectorItem.SlotId.CompareIgnoreCase(_id));
                return;
            }

            _target.SafeSetValue(instance.SlotId.CompareIgnoreCase(_id));
        }
    }
}
