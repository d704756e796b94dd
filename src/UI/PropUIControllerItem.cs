/*
 * Binds the generic list-controller item to props, their reference type, prop elements and PropUI.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/PropUIControllerItem")]
    internal class PropUIControllerItem : UIControllerItem<Prop, PropReference, PropUiElement, PropUI> { }
}
