/*
 * Serializable provocation records. Each entry links a user id string to a target id string, along
 * with the provocation turn.
 */
using System;
using Rentetor.ValleLia.TacticMap.Characters;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [Serializable]
    public struct ProvocationData
    {
        public ProvokedUnitData[] provokedUnits;
    }

    [Serializable]
    public struct ProvokedUnitData
    {
        public string userId;
        public string targetId;
        public int provocationTurn;
    }
}
