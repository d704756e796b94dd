/*
 * Forwards a weapon's sheet to a sheet view, giving it null when there is no weapon.
 */
using Rentetor.ValleLia.Weapons.UI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceSheetView : WeaponInstanceUiElement
    {
        [SerializeField] private WeaponSheetView _sheetView;

        protected override void SetUp(WeaponInstance instance)
        {
            _sheetView.SetInstance(instance?.Sheet);
        }
    }
}
