using System.Collections.Generic;
using Rentetor.Tools.GUI;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// A mission: its rooms, as pools linked by directions (the first pool is where it starts), its
    /// biome, its objectives (the first main one counts) and default rewards, and its enemy
    /// reinforcements.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionSheet", menuName = "ValleLia/Missions/MissionSheet")]
    public class MissionSheet : RentetorScriptableObject, IUniqueId
    {
        [SerializeField] private EDirection _direction = EDirection.Down;
        [SerializeField] private bool _oneExitPerRoom;
        [SerializeField] private bool _isBossMission;
        [SerializeField] private List<MissionRoomPool> _pools = new List<MissionRoomPool>();

        [Header("Biome")]
        [SerializeField] private BiomeSheet _biome;
        [SerializeField] private EBiome _biomeType = EBiome.Always;

        [Header("Objectives")]
        [SerializeField] private List<MissionObjective> _objectives = new List<MissionObjective>();
        [SerializeField] private List<MissionObjective> _secondaryObjectives = new List<MissionObjective>();
        [SerializeField] private MissionReward _defaultReward;
        [SerializeField] private MissionReward _secondaryReward;

        [SerializeField] private EnemyReinforcementsConfig _reinforcements;

        /// <summary>
        /// The asset name is the id.
        /// </summary>
        public string UniqueId => name;

        public string DisplayName => name;

        /// <summary>
        /// The direction the first room is entered from.
        /// </summary>
        public EDirection Direction => _direction;

        /// <summary>
        /// True when a room keeps a single exit: leaving it clears all its exit squares.
        /// </summary>
        public bool OneExitPerRoom => _oneExitPerRoom;

        /// <summary>
        /// True for a mission fought against a boss.
        /// </summary>
        public bool IsBossMission => _isBossMission;

        public BiomeSheet Biome => _biome;

        public EBiome BiomeType => _biomeType;

        public List<MissionObjective> Objectives => _objectives;

        public List<MissionObjective> SecondaryObjectives => _secondaryObjectives;

        public MissionReward GetDefaultReward(EMissionRewardCategory category)
        {
            return category == EMissionRewardCategory.Secondary ? _secondaryReward : _defaultReward;
        }

        public bool TryGetReinforcementsConfig(RoomSeedsConfig seeds, out EnemyReinforcementsConfig config)
        {
            config = _reinforcements;
            return config != null;
        }

        #region Rooms

        /// <summary>
        /// The room picked for the first pool, with that pool's id; null when the mission has no
        /// room.
        /// </summary>
        public string GetFirstRoomId(out string poolId)
        {
            var pool = _pools.Count > 0 ? _pools[0] : null;
            poolId = pool?.Id;
            if (pool == null)
            {
                return null;
            }

            pool.Pick();
            return pool.PickedRoomId;
        }

        /// <summary>
        /// The room reached by leaving the room (of the pool, or of the first pool holding it when
        /// poolId is empty) in direction. A pool with no transition that way leads through its first
        /// one instead, and nextDirection tells which direction was taken. With no next room it
        /// returns null and nextDirection is Down.
        /// </summary>
        public string NextRoomId(string roomId, string poolId, EDirection direction, out EDirection nextDirection, out string nextPoolId)
        {
            nextDirection = EDirection.Down;
            nextPoolId = null;

            var pool = FindPool(roomId, poolId);
            if (pool == null || pool.Transitions.Count == 0)
            {
                return null;
            }

            var transition = pool.Transitions[0];
            foreach (var item in pool.Transitions)
            {
                if (item.direction == direction)
                {
                    transition = item;
                    break;
                }
            }

            var next = GetPool(transition.nextPoolId);
            if (next == null)
            {
                return null;
            }

            next.Pick();
            nextDirection = transition.direction;
            nextPoolId = next.Id;
            return next.PickedRoomId;
        }

        /// <summary>
        /// True when the room's pool leads anywhere.
        /// </summary>
        public bool HasNextRoom(string roomId, string poolId)
        {
            var pool = FindPool(roomId, poolId);
            return pool != null && pool.Transitions.Count > 0;
        }

        /// <summary>
        /// True when one of the path's rooms still has a direction to leave by; each such entry is
        /// added to withNextRoom when given.
        /// </summary>
        public bool HasNextRoom(List<MissionPathEntry> path, List<MissionPathEntry> withNextRoom)
        {
            bool any = false;
            var directions = new List<EDirection>(4);
            foreach (var entry in path)
            {
                directions.Clear();
                FillRemainingTransitionDirections(entry, directions);
                if (directions.Count == 0)
                {
                    continue;
                }

                any = true;
                withNextRoom?.Add(entry);
            }

            return any;
        }

        /// <summary>
        /// Adds the directions the room of the entry leads to and that the path has not taken yet;
        /// none for a removed entry.
        /// </summary>
        public void FillRemainingTransitionDirections(MissionPathEntry entry, List<EDirection> directions)
        {
            if (entry == null || entry.removed)
            {
                return;
            }

            var pool = FindPool(entry.roomId, entry.poolId);
            if (pool == null)
            {
                return;
            }

            foreach (var transition in pool.Transitions)
            {
                if (!entry.HasTransition(transition.direction) && !directions.Contains(transition.direction))
                {
                    directions.Add(transition.direction);
                }
            }
        }

        /// <summary>
        /// Picks a room for every pool that has none yet.
        /// </summary>
        public void ForcePickAllRooms()
        {
            foreach (var pool in _pools)
            {
                pool.Pick();
            }
        }

        /// <summary>
        /// Adds the rooms picked so far, once each.
        /// </summary>
        public void FillPickedRooms(List<string> roomIds)
        {
            foreach (var pool in _pools)
            {
                if (!string.IsNullOrEmpty(pool.PickedRoomId) && !roomIds.Contains(pool.PickedRoomId))
                {
                    roomIds.Add(pool.PickedRoomId);
                }
            }
        }

        private MissionRoomPool GetPool(string poolId)
        {
            return string.IsNullOrEmpty(poolId) ? null : _pools.Find(pool => pool.Id == poolId);
        }

        private MissionRoomPool FindPool(string roomId, string poolId)
        {
            return GetPool(poolId) ?? _pools.Find(pool => pool.Contains(roomId));
        }

        #endregion
    }
}
