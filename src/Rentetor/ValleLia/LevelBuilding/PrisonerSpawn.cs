using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where a prisoner of the given sheet is placed when the room is built.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/PrisonerSpawn")]
    public class PrisonerSpawn : SpawnPoint
    {
        public PrisonerSheet sheet;
    }
}
