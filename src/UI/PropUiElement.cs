/*
 * Base for prop UI pieces; the subclasses here override SetUp(Prop) to refresh.
 */
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public abstract class PropUiElement : SelectableUiElement<Prop> { }
}
