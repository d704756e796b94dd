using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Where enemy reinforcements may arrive during the fight.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/EnemyReinforcementSpawnPoint")]
    public class EnemyReinforcementSpawnPoint : MonoBehaviour
    {
    }
}
