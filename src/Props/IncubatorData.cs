/*
 * Serializable state: turns since spawn and a knocking flag.
 */
using System;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [Serializable]
    public struct IncubatorData
    {
        public int turnsSinceSpawn;
        public bool knocking;
    }
}
