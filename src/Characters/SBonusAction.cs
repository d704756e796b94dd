/*
 * Serializable bonus-action record holding a turn plus unit and ability strings.
 */
using System;

namespace Rentetor.ValleLia.TacticMap.Characters
{
    [Serializable]
    public struct SBonusAction
    {
        public int turn;
        public string unit;
        public string ability;
    }
}
