/*
 * Flags the view as empty when there is no weapon or the weapon has no sheet, so a sheetless
 * instance also counts as empty.
 */
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceNullView : WeaponInstanceUiElement
    {
        [SerializeField] private BoolTarget _isEmptyTarget;

        protected override void SetUp(WeaponInstance instance)
        {
            bool isEmpty = instance?.Sheet == null;
            _isEmptyTarget.SafeSetValue(isEmpty);
        }
    }
}
