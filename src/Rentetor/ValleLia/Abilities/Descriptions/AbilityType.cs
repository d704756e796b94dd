using System;
using Rentetor.Tools;

namespace Rentetor.ValleLia.Abilities.Descriptions
{
    /// <summary>
    /// The kind of an ability as shown to the player, in full (e.g. "[Passive]") and as a short
    /// tag (e.g. a linked "Pa").
    /// </summary>
    [Serializable]
    public class AbilityType
    {
        [ContextualizedText] public string fullType;
        [ContextualizedText] public string shortType;

        public AbilityType()
        {
        }

        public AbilityType(string fullType, string shortType)
        {
            this.fullType = fullType;
            this.shortType = shortType;
        }
    }
}
