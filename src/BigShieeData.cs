/*
 * Serializable state storing a weapon pick, room ids used for drops, hit points before a mortar
 * and applied reduction steps.
 */
using System;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public struct BigShieeData
    {
        public string latestWeaponPick;
        public string roomToDropId;
        public string uberCannonTargetRoomToDropId;
        public int hpBeforeMortar;
        public int mortarDamageReductionStepsApplied;
    }
}
