/*
 * Serializable jump state: the current jump node and a list of jump nodes as history.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public struct MayaTotemData
    {
        public NullableNode jumpNode;
        public List<NullableNode> jumpHistory;
    }
}
