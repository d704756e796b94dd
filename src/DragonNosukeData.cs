/*
 * Serializable state holding valid positions as nullable nodes plus two weapon strings.
 */
using System;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public struct DragonNosukeData
    {
        public NullableNode[] validPositions;
        public string weapon1;
        public string weapon2;
    }
}
