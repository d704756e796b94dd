using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where an enemy of enemySheet is placed when the room is built, facing overridenDirection
    /// (None: the room's default facing), starting as its tags say.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/EnemySpawnPoint")]
    public class EnemySpawnPoint : SpawnPoint
    {
        public EnemySheet enemySheet;
        public EDirection overridenDirection;
        public List<EEnemySpawnPointTag> tags = new List<EEnemySpawnPointTag>();
    }
}
