using Rentetor.Tools.GUI;
using Rentetor.Tools.References;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// A selectable view of one characteristic, reached through a characteristic reference.
    /// </summary>
    [UnityEngine.AddComponentMenu("ValleLia/Characteristics/CharacteristicUI")]
    public class CharacteristicUI : SelectableUI<Characteristic, Reference<Characteristic>, SelectableUiElement<Characteristic>>
    {
    }
}
