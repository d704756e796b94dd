using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.UI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceContextUnitView : WeaponInstanceContextUiElement
    {
        [SerializeField] private CharacterInstanceUI _view;

        protected override void SetUp(WeaponInstanceContext context)
        {
            if (_view.IsNull()) return;
            // A null context clears the view, as for the weapon view.
            _view.SetInstance(context?.unit);
        }
    }
}
