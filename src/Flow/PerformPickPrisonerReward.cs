/*
 * A transition with an empty run: GetRun returns null, so there is no coroutine to wait on.
 */
using System.Collections;
using Rentetor.Tools.FSM;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class PerformPickPrisonerReward : TransitionView
    {
        protected override IEnumerator GetRun()
        {
            return null;
        }
    }
}
