/*
 * Shows a weapon's owning character in a character view, giving it null when there is no weapon.
 */
using Rentetor.ValleLia.TacticMap.UI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceOwnerView : WeaponInstanceUiElement
    {
        [SerializeField] private CharacterInstanceUI _ownerView;

        protected override void SetUp(WeaponInstance instance)
        {
            _ownerView.SetInstance(instance?.Owner);
        }
    }
}
