/*
 * Bit flags selecting damage reductions. The AllCover and AllSurge members combine bits, and All,
 * as ~0, sets every bit of the short.
 */
using System;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [Flags]
    public enum EDamageReductionType : short
    {
        None = 0,
        Cover = 1,
        Surge = 1 << 1,
        Adrenaline = 1 << 2,
        CoverCharacteristic = 1 << 3,
        AllCover = Cover | CoverCharacteristic,
        AllSurge = Surge | Adrenaline,
        All = ~0
    }
}
