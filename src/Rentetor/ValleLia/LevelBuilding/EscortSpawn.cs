using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where an escorted unit is placed when the room is built.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/EscortSpawn")]
    public class EscortSpawn : SpawnPoint
    {
    }
}
