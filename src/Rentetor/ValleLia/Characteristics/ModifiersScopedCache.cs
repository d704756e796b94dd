using System;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// The modifier set an ability table keeps for one ability. The table hands out this same
    /// instance each time, so adding it and later removing it takes out exactly what was added.
    /// </summary>
    [Serializable]
    public class ModifiersScopedCache : Modifiers
    {
    }
}
