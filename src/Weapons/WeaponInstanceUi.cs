/*
 * UI that displays a selectable weapon instance, built entirely from the generic base.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    internal class WeaponInstanceUi : SelectableUI<WeaponInstance, WeaponInstanceReference, WeaponInstanceUiElement>
    { }
}
