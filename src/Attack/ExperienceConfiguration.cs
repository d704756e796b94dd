/*
 * Holds designer-set experience values for tactical attacks: a flat boss-kill amount, an assist
 * amount, a flag on whether units must be alive, and a table mapping levels to XP. GetXp looks up
 * a unit's level in that table.
 */
using System;
using UnityEngine;


namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "ExperienceConfiguration", menuName = "ValleLia/TacticMap/Attack/ExperienceConfiguration")]
    public class ExperienceConfiguration : RentetorScriptableObject
    {
        [System.Serializable]
        struct LevelXpKeyValue
        {
            public int level;
            public int xp;
        }

        [SerializeField]private int _xpKilledBoss = 20;
        public int XpKilledBoss => _xpKilledBoss;

        [Header("XP Computing")]
        [SerializeField]LevelXpKeyValue[] _xpPerLevel;

        [SerializeField]int _xpKilledEnemyAssist;
        public int XpKilledEnemyAssist => _xpKilledEnemyAssist;

        [SerializeField]bool unitsMustBeAlive;
        public bool UnitsMustBeAlive => unitsMustBeAlive;

        /// <summary>
        /// Does a linear scan and returns the xp of the first entry whose level equals
        /// unit.EnemyLevel. An unmatched level or an empty table gives 0. For entries {1:5},{1:9},
        /// level 1 gives 5.
        /// </summary>
        public int GetXp(CharacterInstance unit)
        {
            for(int i = 0; i < _xpPerLevel.Length; i++)
            {
                if(_xpPerLevel[i].level == unit.EnemyLevel)
                {
                    return _xpPerLevel[i].xp;
                }
            }
            return 0;
        }

        public void EditorSetXpKilledEnemyAssist(int value)
        {
            _xpKilledEnemyAssist = value;
        }
    }
}
