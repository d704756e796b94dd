/*
 * A state-machine transition that stops the shared weapon tooltip preview and waits for that to
 * finish before it completes.
 */
using System.Collections;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class KillWeaponPreviewTransition : TransitionView
    {
        protected override IEnumerator GetRun()
        {
            yield return WeaponTooltipPreview.KillAndWait();
        }
    }
}
