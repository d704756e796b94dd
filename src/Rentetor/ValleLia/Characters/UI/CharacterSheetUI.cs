using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.Characters.UI
{
    /// <summary>
    /// A view of a character sheet made of CharacterSheetUiElements.
    /// </summary>
    [AddComponentMenu("ValleLia/Characters/UI/CharacterSheetUI")]
    public class CharacterSheetUI : SelectableUI<CharacterSheet, Reference<CharacterSheet>, CharacterSheetUiElement>
    {
    }
}
