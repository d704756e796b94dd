using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Controller item binding ability UI elements to an ability context.
    /// </summary>
    [AddComponentMenu("ValleLia/Abilities/AbilityControllerItem")]
    public class AbilityControllerItem : UIControllerItem<AbilityContext, Reference<AbilityContext>, AbilityUiElement, AbilityUI>
    {
    }
}
