/*
 * Serializable per-phase state. Three attack records hold hit points before a nuke, pick counts,
 * and picked strings, room ids or indexes. Two move records hold a cancellation flag, picked
 * indexes, whether the unit moved at turn start, and the latest and penultimate directions.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public struct JkP1Attack
    {
        public int hpBeforeNuke;
        public List<string> randomPicks;
        public string roomToDropFromId;
    }

    [Serializable]
    public struct JkP2Attack
    {
        public int hpBeforeNuke;
        public int laserPicks;
        public int lavaKickPicks;
        public int missilesPicks;
    }

    [Serializable]
    public struct JkP3Attack
    {
        public List<int> crushPickedIndexes;
        public int laserPicks;
        public int bombsPicks;
    }

    [Serializable]
    public struct JkP1Move
    {
        public bool cancelled;
        public List<int> pickedIndexes;
    }

    [Serializable]
    public struct JkP2Move
    {
        public bool movedAtTurnStart;
        public EDirection latestDirection;
        public EDirection penultimateDirection;
    }
}
