using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// One revealed room of a mission's path, as saved: the room and its pool, the direction it was
    /// entered from, the turn it was revealed, the index of the entry it was revealed from (-1 for
    /// none), the offset of a room placed apart from the others, and the directions already taken
    /// out of it (transitions).
    /// </summary>
    [Serializable]
    public class MissionPathEntry
    {
        public string roomId;
        public string poolId;
        public EDirection direction;
        public int turnOfReveal;
        public bool removed;
        public int revealedFromRoomIndex;
        public Vector3 disjointedOffset;
        public List<Transition> transitions = new List<Transition>();

        public MissionPathEntry(string roomId, string poolId, EDirection direction, int turnOfReveal, bool removed, int revealedFromRoomIndex, Vector3 disjointedOffset = default)
        {
            this.roomId = roomId;
            this.poolId = poolId;
            this.direction = direction;
            this.turnOfReveal = turnOfReveal;
            this.removed = removed;
            this.revealedFromRoomIndex = revealedFromRoomIndex;
            this.disjointedOffset = disjointedOffset;
        }

        /// <summary>
        /// Records that the path left this room in the direction, to a room of the pool.
        /// </summary>
        public void AddTransition(EDirection direction, string poolId)
        {
            transitions.Add(new Transition { direction = direction, poolId = poolId });
        }

        public bool HasTransition(EDirection direction)
        {
            return transitions.Exists(t => t.direction == direction);
        }

        public void RemoveTransition(EDirection direction)
        {
            transitions.RemoveAll(t => t.direction == direction);
        }

        [Serializable]
        public struct Transition
        {
            public EDirection direction;
            public string poolId;
        }
    }
}
