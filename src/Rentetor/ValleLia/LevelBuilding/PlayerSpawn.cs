using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where a player unit may be placed, and the direction it then faces.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/PlayerSpawn")]
    public class PlayerSpawn : SpawnPoint
    {
        public EDirection overridenDirection;
    }
}
