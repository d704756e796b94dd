using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Enemy reinforcements of a room or a mission: which enemies arrive, how many each turn (the
    /// map is topped up to a number of living enemies, a few at a time), and whether some of them
    /// arrive close to the player units.
    /// </summary>
    [CreateAssetMenu(fileName = "EnemyReinforcementsConfig", menuName = "ValleLia/LevelBuilding/EnemyReinforcementsConfig")]
    public class EnemyReinforcementsConfig : RentetorScriptableObject
    {
        [SerializeField] private List<EnemySheet> _enemies = new List<EnemySheet>();
        [SerializeField] private int _maxEnemiesAlive = 6;
        [SerializeField] private int _maxSpawnsPerTurn = 2;

        [Header("Close reinforcements")]
        [SerializeField] private bool _closeReinforcements;
        [SerializeField] private int _closeMinDistance = 2;
        [SerializeField] private int _closeMaxDistance = 4;
        [SerializeField] private int _closeAmount = 1;

        /// <summary>
        /// True when some reinforcements arrive between the close distances of a player unit.
        /// </summary>
        public bool HasCloseReinfrocements => _closeReinforcements;

        public int GetCloseReinforcementsMinDistance() => _closeMinDistance;

        public int GetCloseReinforcementsMaxDistance() => _closeMaxDistance;

        /// <summary>
        /// How many of the reinforcements arrive close to the player units.
        /// </summary>
        public int GetCloseReinforcementsAmount() => _closeAmount;

        /// <summary>
        /// Enemies to spawn with this many alive: enough to reach the maximum of living enemies,
        /// at most the spawns per turn. For example 6 max, 2 per turn and 5 alive gives 1.
        /// </summary>
        public int GetSpawnCount(int alive)
        {
            return Mathf.Clamp(_maxEnemiesAlive - alive, 0, _maxSpawnsPerTurn);
        }

        /// <summary>
        /// Adds count enemies drawn at random from the config's enemies (none when it has none).
        /// </summary>
        public void FillSpawns(int count, List<EnemySheet> sheets)
        {
            if (_enemies.Count == 0)
            {
                return;
            }

            for (int i = 0; i < count; i++)
            {
                sheets.Add(_enemies[Random.Range(0, _enemies.Count)]);
            }
        }
    }
}
