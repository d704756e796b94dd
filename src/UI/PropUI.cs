using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // the main reference of the prop that other components can get (interaction, trigger, ...), this component is a bridge
    // between map entity and UI entity
    internal class PropUI : SelectableUI<Prop, PropReference, PropUiElement> { }
}
