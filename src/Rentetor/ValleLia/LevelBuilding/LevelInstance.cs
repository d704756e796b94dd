using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A built level piece: its tilemap layers and the spawn points placed under it. A level may
    /// hold several spawn profiles (RoomProfileConfig); once one is picked, the spawn points under
    /// the other profiles are left out, while those under no profile always count.
    /// </summary>
    public class LevelInstance : MonoBehaviour
    {
        private List<RoomTilemap> _tilemaps;

        /// <summary>
        /// Every layer of the level, inactive ones included, in hierarchy order.
        /// </summary>
        public IReadOnlyList<RoomTilemap> AllTilemaps => _tilemaps ??= new List<RoomTilemap>(GetComponentsInChildren<RoomTilemap>(true));

        public RoomProfileConfig PickedRoomProfileConfig { get; private set; }

        public List<MinerSpawn> GetMinerSpawnPoints()
        {
            var spawns = new List<MinerSpawn>();
            FillActive(spawns);
            return spawns;
        }

        /// <summary>
        /// Picks one of the level's spawn profiles: among those whose difficulty the seeds allow
        /// (all of them when none is allowed), the one the seed points at. The picked profile's
        /// object is activated and the others deactivated.
        /// </summary>
        public void PickAndSetUpSpawnProfile(RoomSeedsConfig seeds)
        {
            var profiles = GetComponentsInChildren<RoomProfileConfig>(true);
            if (profiles.Length == 0)
            {
                PickedRoomProfileConfig = null;
                return;
            }

            var candidates = new List<RoomProfileConfig>(profiles.Length);
            foreach (var profile in profiles)
            {
                if (seeds.IsAllowed(profile.Difficulty))
                {
                    candidates.Add(profile);
                }
            }

            if (candidates.Count == 0)
            {
                candidates.AddRange(profiles);
            }

            int index = (seeds.seed % candidates.Count + candidates.Count) % candidates.Count;
            PickedRoomProfileConfig = candidates[index];
            foreach (var profile in profiles)
            {
                profile.gameObject.SetActive(profile == PickedRoomProfileConfig);
            }
        }

        /// <summary>
        /// Fills the spawn points of type T of the level, inactive ones included, except those under
        /// a spawn profile that is not the picked one. Before a profile is picked, the seeds pick
        /// one.
        /// </summary>
        protected void FillActive<T>(List<T> results, RoomSeedsConfig seeds) where T : Component
        {
            if (PickedRoomProfileConfig == null)
            {
                PickAndSetUpSpawnProfile(seeds);
            }

            FillActive(results);
        }

        /// <summary>
        /// Fills the spawn points of type T of the level, inactive ones included, except those under
        /// a spawn profile that is not the picked one.
        /// </summary>
        protected void FillActive<T>(List<T> results) where T : Component
        {
            foreach (var item in GetComponentsInChildren<T>(true))
            {
                var profiles = item.GetComponentsInParent<RoomProfileConfig>(true);
                if (profiles.Length == 0 || profiles[0] == PickedRoomProfileConfig)
                {
                    results.Add(item);
                }
            }
        }
    }
}
