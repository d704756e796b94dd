using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// One step of a mission: the rooms it may be played in (one is picked at random, once) and the
    /// pools its room leads to, one per direction.
    /// </summary>
    [Serializable]
    public class MissionRoomPool
    {
        [SerializeField] private string _id;
        [SerializeField] private List<string> _roomIds = new List<string>();
        [SerializeField] private List<Transition> _transitions = new List<Transition>();

        [NonSerialized] private string _pickedRoomId;

        public string Id => _id;

        public IReadOnlyList<Transition> Transitions => _transitions;

        /// <summary>
        /// The room picked for the pool, null until Pick.
        /// </summary>
        public string PickedRoomId => _pickedRoomId;

        public bool Contains(string roomId)
        {
            return _roomIds.Contains(roomId);
        }

        /// <summary>
        /// Picks the pool's room at random unless it has one already.
        /// </summary>
        public void Pick()
        {
            if (string.IsNullOrEmpty(_pickedRoomId) && _roomIds.Count > 0)
            {
                _pickedRoomId = _roomIds[UnityEngine.Random.Range(0, _roomIds.Count)];
            }
        }

        /// <summary>
        /// The pool reached by leaving this one's room in direction.
        /// </summary>
        [Serializable]
        public struct Transition
        {
            public EDirection direction;
            public string nextPoolId;
        }
    }
}
