using System;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// Saved state of this boss beyond the common boss data; it keeps nothing of its own yet.
    /// </summary>
    [Serializable]
    public struct AllenONeilData
    {
    }
}
