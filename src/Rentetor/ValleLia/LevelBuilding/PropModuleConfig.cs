using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// One kind of prop module (cover, obstacle, destructible...) a tile can list; the props table
    /// builds the matching module for each config a tile lists.
    /// </summary>
    [CreateAssetMenu(fileName = "PropModuleConfig", menuName = "ValleLia/LevelBuilding/PropModuleConfig")]
    public class PropModuleConfig : RentetorScriptableObject
    {
    }
}
