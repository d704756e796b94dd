using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A place of a room where something is put when the room is built: the node at its position
    /// whose elevation parity matches isOdd.
    /// </summary>
    public abstract class SpawnPoint : MonoBehaviour
    {
        public bool isOdd;

        public Vector3 position => transform.position;
    }
}
