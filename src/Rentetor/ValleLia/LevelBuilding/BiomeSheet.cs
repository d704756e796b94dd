using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A biome (its skybox, shadows and endemic enemies are keyed on it).
    /// </summary>
    [CreateAssetMenu(fileName = "BiomeSheet", menuName = "ValleLia/LevelBuilding/BiomeSheet")]
    public class BiomeSheet : RentetorScriptableObject
    {
    }
}
