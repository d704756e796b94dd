using System;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.Difficulty
{
    /// <summary>
    /// Shop prices per difficulty: a modifier applied to both ends of a price range.
    /// </summary>
    [CreateAssetMenu(fileName = "PricesDifficultyTable", menuName = "ValleLia/Difficulty/PricesDifficultyTable")]
    public class PricesDifficultyTable : DifficultyTable<PricesDifficultyTable.Settings>
    {
        /// <summary>
        /// The range with the current difficulty's modifier applied; unchanged without settings.
        /// </summary>
        public Vector2Int GetModifiedPriceRange(Vector2Int range)
        {
            if (!TryGetSettings(out var settings) || settings.priceModifier == null)
            {
                return range;
            }

            return new Vector2Int(settings.priceModifier.GetModifiedValue(range.x), settings.priceModifier.GetModifiedValue(range.y));
        }

        [Serializable]
        public class Settings : GameplayDifficultySettings
        {
            public ModifierImplementation priceModifier;
        }
    }
}
