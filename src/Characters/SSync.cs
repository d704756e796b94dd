/*
 * Serializable synchronization record holding its turn and a list of attacker strings.
 */
using System;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap.Characters
{
    [Serializable]
    public struct SSync
    {
        public int turn;
        public List<string> attackers;
    }
}
