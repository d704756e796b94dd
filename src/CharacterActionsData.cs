/*
 * Serializable records for a character's action counters, including a bonus-movement array, and
 * for one turn of attack history. The history holds the turn, the distinct enemy ids hit and the
 * individual attack entries.
 */
using System;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public struct CharacterActionsData
    {
        public int actionPoints;
        public int bonusActions;
        public int movementPoints;
        public int movementActionPoints;
        public int[] bonusMovements;
    }
}

namespace Rentetor.ValleLia.TacticMap.Characters
{
    [Serializable]
    public struct UnitAttackTurnData
    {
        public int turn;
        public List<string> enemiesHitDistinct;
        public List<UnitAttackData> attacks;
    }
}
