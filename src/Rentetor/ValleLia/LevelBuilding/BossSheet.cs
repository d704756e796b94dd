using System.Collections.Generic;
using Rentetor.Tools.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A boss: its name, animation prefix and layers, preview illustration, abilities, base characteristics, the
    /// modules its body is made of, and its footprint. The footprint is a pattern of cells around the boss's node
    /// (an alternative one for the bosses that change shape), each cell rising from the base elevation plus its
    /// relative elevation up to MaxHeight. The asset name is its id.
    /// </summary>
    [CreateAssetMenu(fileName = "BossSheet", menuName = "ValleLia/LevelBuilding/BossSheet")]
    public class BossSheet : RentetorScriptableObject
    {
        [SerializeField] private string _animationPrefix;
        [SerializeField] private List<string> _layerPrefixes = new List<string>();
        [SerializeField] private AssetReferenceAtlasedSprite _gameplayPreview = new AssetReferenceAtlasedSprite();
        [SerializeField] private List<Ability> _abilities = new List<Ability>();
        [SerializeField] private SerializedDictionary<Characteristic, int> _characteristics =
            new SerializedDictionary<Characteristic, int>();
        [SerializeField] private List<BossModuleSheet> _modules = new List<BossModuleSheet>();

        [Header("Footprint")]
        [SerializeField] private AoEPatron _patron;
        [SerializeField] private AoEPatron _alternativePatron;
        [SerializeField] private int _maxHeight;
        [Tooltip("x, y: offset of a cell from the boss's node; z: elevation of the cell's bottom above the node.")]
        [SerializeField] private List<Vector3Int> _relativeElevations = new List<Vector3Int>();
        [SerializeField] private List<Vector3Int> _alternativeRelativeElevations = new List<Vector3Int>();

        public string UniqueId => name;

        /// <summary>
        /// The asset name up to its first dot.
        /// </summary>
        public string DisplayName => name.Split('.')[0];

        public string AnimationPrefix => _animationPrefix;

        /// <summary>
        /// Names appended to a prefix to name the boss's layered animation tables.
        /// </summary>
        public List<string> LayerPrefixes => _layerPrefixes;

        public AssetReferenceAtlasedSprite GameplayPreview => _gameplayPreview;

        public List<Ability> Abilities => _abilities;

        public List<BossModuleSheet> Modules => _modules;

        /// <summary>
        /// Highest elevation, above the boss's node, that its body fills.
        /// </summary>
        public int MaxHeight => _maxHeight;

        /// <summary>
        /// The footprint; the alternative one when asked and set.
        /// </summary>
        public AoEPatron GetPatron(bool alternative) => alternative && _alternativePatron != null ? _alternativePatron : _patron;

        /// <summary>
        /// Elevation, above the center's, where the body starts on the cell; 0 for a cell that lists none.
        /// </summary>
        public int GetRelativeElevation(bool alternative, Vector3Int center, Vector3Int cell)
        {
            var elevations = alternative && _alternativePatron != null ? _alternativeRelativeElevations : _relativeElevations;
            foreach (var entry in elevations)
            {
                if (center.x + entry.x == cell.x && center.y + entry.y == cell.y)
                {
                    return entry.z;
                }
            }
            return 0;
        }

        /// <summary>
        /// The sheet's base value of the characteristic (0 when it gives none) with the modifiers applied.
        /// </summary>
        public int GetValue(Characteristic characteristic, Modifiers modifiers = null)
        {
            _characteristics.TryGetValue(characteristic, out int value);
            return modifiers == null ? value : modifiers.GetModifiedValue(characteristic, value);
        }
    }
}
