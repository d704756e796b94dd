using Rentetor.Tools.References;
using Rentetor.ValleLia.LevelBuilding;
using UnityEngine;

namespace Rentetor.ValleLia.Missions
{
    /// <summary>
    /// Shared slot for the mission being played.
    /// </summary>
    [CreateAssetMenu(fileName = "MissionSheetReference", menuName = "ValleLia/Missions/MissionSheetReference")]
    public class MissionSheetReference : Reference<MissionSheet>
    {
        /// <summary>
        /// The biome of the mission held, Always when there is none.
        /// </summary>
        public EBiome Biome => HasValue ? Object.BiomeType : EBiome.Always;
    }
}
