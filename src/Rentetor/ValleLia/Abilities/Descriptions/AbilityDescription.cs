using System;
using Rentetor.Tools;

namespace Rentetor.ValleLia.Abilities.Descriptions
{
    /// <summary>
    /// The text that describes what an ability does.
    /// </summary>
    [Serializable]
    public class AbilityDescription
    {
        [ContextualizedText] public string description;

        public AbilityDescription()
        {
        }

        public AbilityDescription(string description)
        {
            this.description = description;
        }
    }
}
