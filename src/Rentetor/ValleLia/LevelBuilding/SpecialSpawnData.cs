using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Kind of special spawn point (what the level puts or calls there).
    /// </summary>
    [CreateAssetMenu(fileName = "SpecialSpawnData", menuName = "ValleLia/LevelBuilding/SpecialSpawnData")]
    public class SpecialSpawnData : RentetorScriptableObject
    {
    }
}
