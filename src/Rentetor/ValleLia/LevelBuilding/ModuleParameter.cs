using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// Key of a value a tile gives to the prop modules built from it (a health amount, an
    /// animation, a fallback tile...); Type tells which kind of value the tile holds for it.
    /// </summary>
    [CreateAssetMenu(fileName = "ModuleParameter", menuName = "ValleLia/LevelBuilding/ModuleParameter")]
    public class ModuleParameter : RentetorScriptableObject
    {
        [SerializeField] private EModuleParameterType _type;

        public EModuleParameterType Type => _type;
    }
}
