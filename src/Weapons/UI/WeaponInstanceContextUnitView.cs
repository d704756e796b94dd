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
            // Assumes the context is not null, unlike the weapon view.
            _view.SetInstance(context.unit);
        }
    }
}
