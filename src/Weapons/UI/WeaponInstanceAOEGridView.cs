using Rentetor.ValleLia.Weapons.UI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    /// <summary>
    ///     Displays the aoe grid of a weapon instance's AOE.
    /// </summary>
    internal class WeaponInstanceAOEGridView : WeaponInstanceUiElement
    {
        [SerializeField] private AoEPatronView _view;


        protected override void SetUp(WeaponInstance weapon)
        {
            // A null instance passes a null AoE to the view.
            _view.Setup(weapon.Safe()?.Aoe);
        }
    }
}
