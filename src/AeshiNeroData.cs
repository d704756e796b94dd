/*
 * Serializable state holding a chosen weapon index, two float weights and a laser-charging flag.
 */
using System;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public struct AeshiNeroData
    {
        public int chosenWeapon;
        public float biteWeight;
        public float missilesWeight;
        public bool chargingLaser;
    }
}
