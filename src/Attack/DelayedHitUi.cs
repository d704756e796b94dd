/*
 * Binds the selectable UI system to DelayedHit, with DelayedHitUiElement as the base type for
 * per-hit view elements.
 */
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class DelayedHitUi : SelectableUI<DelayedHit, DelayedHitReference, DelayedHitUiElement> { }

    public abstract class DelayedHitUiElement : SelectableUiElement<DelayedHit> {}
}
