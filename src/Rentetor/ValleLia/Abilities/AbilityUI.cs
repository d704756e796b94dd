using Rentetor.Tools.GUI;
using Rentetor.Tools.References;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// A selectable view of one ability context, reached through a reference.
    /// </summary>
    [UnityEngine.AddComponentMenu("ValleLia/Abilities/AbilityUI")]
    public class AbilityUI : SelectableUI<AbilityContext, Reference<AbilityContext>, AbilityUiElement>
    {
    }
}
