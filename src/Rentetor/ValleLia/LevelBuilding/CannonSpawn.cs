using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where a cannon may be placed during the fight, and the direction it faces.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/CannonSpawn")]
    public class CannonSpawn : SpawnPoint
    {
        public EDirection direction;
    }
}
