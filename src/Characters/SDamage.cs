/*
 * Serializable damage record for one target: own damage, total damage and dodge.
 */
using System;

namespace Rentetor.ValleLia.TacticMap.Characters
{
    [Serializable]
    public struct SDamage
    {
        public string target;
        public int damageSelf;
        public int damageTotal;
        public int dodge;
    }
}
