using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Pooled copy of an enemy spawn point of a room's picked spawn profile, handed out by
    /// Room.PoolEnemySpawnPoints; free it with the pooler when done.
    /// </summary>
    public class EnemySpawn : IPoolable
    {
        public Vector3 position;
        public bool isOdd;
        public EnemySheet enemySheet;
        public EDirection overridenDirection;
        public readonly List<EEnemySpawnPointTag> tags = new List<EEnemySpawnPointTag>(2);

        public static EnemySpawn Pool(EnemySpawnPoint point)
        {
            var spawn = StaticPooler<EnemySpawn>.Get();
            spawn.position = point.position;
            spawn.isOdd = point.isOdd;
            spawn.enemySheet = point.enemySheet;
            spawn.overridenDirection = point.overridenDirection;
            spawn.tags.AddRange(point.tags);
            return spawn;
        }

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            position = default;
            isOdd = false;
            enemySheet = null;
            overridenDirection = EDirection.None;
            tags.Clear();
        }
    }
}
