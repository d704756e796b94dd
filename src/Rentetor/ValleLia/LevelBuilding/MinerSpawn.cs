using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where a miner is placed when the room is built.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/MinerSpawn")]
    public class MinerSpawn : SpawnPoint
    {
    }
}
