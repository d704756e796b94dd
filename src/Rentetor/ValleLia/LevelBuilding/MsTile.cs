using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A level tile: its footprint and height (Size, in cells and elevation steps), the relative
    /// elevation of each cell of its footprint, the prop modules it makes (FillProps) and the
    /// values it gives those modules, one per module parameter. A parameter the tile has no value
    /// for gives the type's default (0, null, an empty list, EDirection.None).
    /// </summary>
    [CreateAssetMenu(fileName = "MsTile", menuName = "ValleLia/LevelBuilding/MsTile")]
    public class MsTile : MsTileBase
    {
        [SerializeField] private Vector3Int _size = new Vector3Int(1, 1, 0);
        /// <summary>
        /// Relative elevation of each cell of the footprint, x-major (index x * Size.y + y); missing
        /// entries are 0.
        /// </summary>
        [SerializeField] private List<int> _relativeElevations = new List<int>();
        [SerializeField] private List<PropModuleConfig> _props = new List<PropModuleConfig>();
        [SerializeField] private List<ParameterValue> _parameters = new List<ParameterValue>();

        /// <summary>
        /// Footprint (x, y in cells) and height (z, in elevation steps).
        /// </summary>
        public Vector3Int Size => _size;

        /// <summary>
        /// True when the tile makes at least one prop module.
        /// </summary>
        public bool HasProps => _props.Count > 0;

        /// <summary>
        /// Elevation of the cell (x, y) of the footprint relative to the origin cell: 0 on the
        /// origin's level, positive for each step below the neutral height, negative above it.
        /// </summary>
        public int GetRelativeElevation(int x, int y)
        {
            int index = x * _size.y + y;
            return index >= 0 && index < _relativeElevations.Count ? _relativeElevations[index] : 0;
        }

        public void FillProps(List<PropModuleConfig> configs)
        {
            configs.AddRange(_props);
        }

        public bool HasProp(PropModuleConfig config)
        {
            return config != null && _props.Contains(config);
        }

        public int GetIntValue(ModuleParameter parameter) => TryGetValue(parameter, out var value) ? value.intValue : 0;

        public string GetStringValue(ModuleParameter parameter) => TryGetValue(parameter, out var value) ? value.stringValue : null;

        public List<Sprite> GetAnimationValue(ModuleParameter parameter) =>
            TryGetValue(parameter, out var value) && value.animation != null ? value.animation : new List<Sprite>();

        public AssetReferenceT<MsTile> GetTileRef(ModuleParameter parameter) => TryGetValue(parameter, out var value) ? value.tileRef : null;

        public EnemySheet GetEnemySheetValue(ModuleParameter parameter) => TryGetValue(parameter, out var value) ? value.enemySheet : null;

        public AoEPatron GetPatronValue(ModuleParameter parameter) => TryGetValue(parameter, out var value) ? value.patron : null;

        public WeaponSheet GetWeapon(ModuleParameter parameter) => TryGetValue(parameter, out var value) ? value.weapon : null;

        public EDirection GetDirection(ModuleParameter parameter) => TryGetValue(parameter, out var value) ? value.direction : EDirection.None;

        public List<CompositeTileEntryRef> GetTilesList(ModuleParameter parameter) =>
            TryGetValue(parameter, out var value) && value.tiles != null ? value.tiles : new List<CompositeTileEntryRef>();

        private bool TryGetValue(ModuleParameter parameter, out ParameterValue value)
        {
            if (parameter != null)
            {
                foreach (var entry in _parameters)
                {
                    if (entry.parameter == parameter)
                    {
                        value = entry;
                        return true;
                    }
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// The value of one parameter; only the field of the parameter's type is read.
        /// </summary>
        [Serializable]
        private class ParameterValue
        {
            public ModuleParameter parameter;
            public int intValue;
            public string stringValue;
            public List<Sprite> animation = new List<Sprite>();
            public AssetReferenceT<MsTile> tileRef;
            public EnemySheet enemySheet;
            public AoEPatron patron;
            public WeaponSheet weapon;
            public EDirection direction;
            public List<CompositeTileEntryRef> tiles = new List<CompositeTileEntryRef>();
        }
    }
}
