using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons.UI
{
    /// <summary>
    /// A view of a weapon sheet made of WeaponSheetUiElements.
    /// </summary>
    [AddComponentMenu("ValleLia/Weapons/UI/WeaponSheetView")]
    public class WeaponSheetView : SelectableUI<WeaponSheet, Reference<WeaponSheet>, WeaponSheetUiElement>
    {
    }
}
