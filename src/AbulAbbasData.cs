/*
 * Serializable record holding an integer turn offset and a latest bonus string.
 */
using System;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public struct AbulAbbasData
    {
        public int turnOffset;
        public string latestBonus;
    }
}
