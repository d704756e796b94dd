using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// Every characteristic modifier asset, to find again by id the modifiers a save names.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacteristicModifiersTable", menuName = "ValleLia/Characteristics/CharacteristicModifiersTable")]
    public class CharacteristicModifiersTable : ListCollectionAsset<CharacteristicModifier>
    {
        /// <summary>
        /// Null when no modifier has the id.
        /// </summary>
        public CharacteristicModifier GetModifier(string uniqueId)
        {
            return TryGetMatchUniqueId(uniqueId, out var modifier) ? modifier : null;
        }
    }
}
