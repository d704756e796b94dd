/*
 * Climb contract extending IJump. The climb routine receives the walk-line context and a list of
 * coroutine waits.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap
{
    // Play a climb animation
    public interface IClimb : IJump
    {
        IEnumerator OnClimb(WalkLineContext context, List<WaitForRentetorCoroutine> routines);
    }
}
