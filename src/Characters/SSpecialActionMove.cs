/*
 * Serializable special-action move record: turn, invoker, target and distance moved.
 */
using System;

namespace Rentetor.ValleLia.TacticMap.Characters
{
    [Serializable]
    public struct SSpecialActionMove
    {
        public int turn;
        public string invoker;
        public string target;
        public int distanceMoved;
    }
}
