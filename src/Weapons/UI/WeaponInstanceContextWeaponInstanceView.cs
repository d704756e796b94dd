/*
 * Passes the weapon of a unit-weapon context to a weapon view; a null context gives the view null,
 * and without a view nothing happens.
 */
using Rentetor.ValleLia.Weapons.UI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceContextWeaponInstanceView : WeaponInstanceContextUiElement
    {
        [SerializeField] private WeaponInstanceUi _view;

        protected override void SetUp(WeaponInstanceContext context)
        {
            if (_view.IsNull()) return;

            _view.SetInstance(context?.weapon);
        }
    }
}
