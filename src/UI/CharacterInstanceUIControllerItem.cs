/*
 * Binds the generic controller item to character instances, their reference type, their element
 * base and CharacterInstanceUI as the per-row view.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/CharacterInstanceUIControllerItem")]
    public class CharacterInstanceUIControllerItem : UIControllerItem<CharacterInstance, CharacterInstanceReference, CharacterInstanceUiElement, CharacterInstanceUI>
    { }
}
