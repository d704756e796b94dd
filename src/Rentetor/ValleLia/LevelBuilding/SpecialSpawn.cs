using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A special spawn point of a room, of the kind data, facing direction.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/SpecialSpawn")]
    public class SpecialSpawn : MonoBehaviour
    {
        public SpecialSpawnData data;
        public EDirection direction;

        public Vector3 position => transform.position;
    }
}
