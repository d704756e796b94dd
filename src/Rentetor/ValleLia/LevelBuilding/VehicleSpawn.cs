using Rentetor.ValleLia.Vehicles;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where a vehicle is placed when the room is built, with the share of its armor it starts
    /// with.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/VehicleSpawn")]
    public class VehicleSpawn : SpawnPoint
    {
        public VehicleSheet vehicle;
        [Range(0f, 1f)] public float armorRatio = 1f;
    }
}
