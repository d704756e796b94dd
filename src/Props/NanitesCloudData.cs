/*
 * Serializable state: a duration in turns and the turns counted so far.
 */
using System;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [Serializable]
    public struct NanitesCloudData
    {
        public int durationInTurns;
        public int turnsCount;
    }
}
