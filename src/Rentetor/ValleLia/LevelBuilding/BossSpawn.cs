using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where a boss is placed: on the ground node at its position, or on an elevated one when
    /// elevated is set; direction is the facing (None keeps the default one).
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/BossSpawn")]
    public class BossSpawn : MonoBehaviour
    {
        public BossSheet boss;
        public bool elevated;
        public EDirection direction;

        public Vector3 position => transform.position;
    }
}
