using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// One spawn profile of a room: the spawn points under it are used only when the room picks
    /// it. It has a difficulty, and may bring its own enemy reinforcements.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/RoomProfileConfig")]
    public class RoomProfileConfig : MonoBehaviour
    {
        [SerializeField] private RoomProfileDifficulty _difficulty;
        [SerializeField] private EnemyReinforcementsConfig _reinforcements;

        public RoomProfileDifficulty Difficulty => _difficulty;

        public EnemyReinforcementsConfig Reinforcements => _reinforcements;
    }
}
