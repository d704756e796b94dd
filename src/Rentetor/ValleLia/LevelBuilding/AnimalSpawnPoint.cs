using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where an animal of the scenery lives.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/AnimalSpawnPoint")]
    public class AnimalSpawnPoint : MonoBehaviour
    {
        public AnimalSheet sheet;
    }
}
