using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Difficulty grade of a room's spawn profile (objectives and the difficulty table key on it).
    /// </summary>
    [CreateAssetMenu(fileName = "RoomProfileDifficulty", menuName = "ValleLia/LevelBuilding/RoomProfileDifficulty")]
    public class RoomProfileDifficulty : RentetorScriptableObject
    {
    }
}
