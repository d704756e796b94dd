/*
 * Serializable state: the maximum number of uses and the current use count.
 */
using System;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [Serializable]
    public struct TrampolineData
    {
        public int maxUses;
        public int usesCount;
    }
}
