using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.ValleLia.Weapons;

#if !SERVER && UNITY_EDITOR
using System.Linq;
using UnityEditor;
using Rentetor.Tools.SelectedAssets;
using Rentetor.Tools.SelectedAssets.Extensions;
using Rentetor.ValleLia.Vehicles;
#endif

namespace Rentetor.ValleLia.WeaponMods
{
    public class WeaponModAoeOverrideTable : RentetorScriptableObject
    {
        [SerializeField]
        private List<WeaponModSheet> _aoe;
        [SerializeField]
        private WeaponSystemAoeLevels _entries;


        //------LOGIC------//

        public bool TryGetLevel(WeaponSystem system, WeaponModSheet weaponMod, out int level)
        {
            if (system.IsNotNull() && _entries.TryGetValue(system, out AoeLevels aoeLevels))
                return aoeLevels.TryGetLevel(weaponMod, out level);

            foreach (var pair in _entries)
            {
                if (pair.Value.TryGetLevel(weaponMod, out level))
                    return true;
            }

            level = -1;
            return false;
        }

        public bool TryGetAoe(WeaponSystem system, WeaponModSheet weaponMod, out WeaponModSheet aoeMod)
        {
            aoeMod = null;
            if (this.TryGetLevel(system, weaponMod, out int level))
                aoeMod = _aoe.SafeGet(level - 1);

            return aoeMod.IsNotNull();
        }

        public bool TryGetAoe(WeaponSystem system, string modId, WeaponModsTable table, out string aoeModId)
        {
            if (!table.TryGetWeaponMod(modId, out var weaponMod) || !this.TryGetAoe(system, weaponMod, out var aoeMod))
            {
                aoeModId = string.Empty;
                return false;
            }

            aoeModId = aoeMod.Safe()?.UniqueId;
            return !aoeModId.IsNullOrEmpty();
        }

        public bool IsAoe(WeaponModSheet mod)
        {
            return _aoe.Contains(mod);
        }

        public bool TryGetRandom(WeaponSystem system, int level, out WeaponModSheet mod)
        {
            if (!_entries.TryGetValue(system, out var aoeLevels))
            {
                mod = null;
                return false;
            }

            List<WeaponModSheet> sheets = null;
            switch (level)
            {
                case 2:
                    sheets = aoeLevels.advanced;
                    break;
                case 3:
                    sheets = aoeLevels.superior;
                    break;
                default:
                    sheets = aoeLevels.normal;
                    break;
            }

            mod = sheets.Random();
            return mod.IsNotNull();
        }

        public bool TryFill(WeaponSystem system, int level, List<WeaponModSheet> mods)
        {
            if (!_entries.TryGetValue(system, out var aoeLevels))
                return false;

            List<WeaponModSheet> sheets = null;
            switch (level)
            {
                case 2:
                    sheets = aoeLevels.advanced;
                    break;
                case 3:
                    sheets = aoeLevels.superior;
                    break;
                default:
                    sheets = aoeLevels.normal;
                    break;
            }

            if(sheets.IsNullOrEmpty())
                return false;

            mods?.AddRange(sheets);
            return true;
        }

        public bool TryGet(WeaponModSheet weaponMod, out WeaponSystem system, out int level)
        {
            foreach (var pair in _entries)
            {
                if (pair.Value.TryGetLevel(weaponMod, out level))
                {
                    system = pair.Key;
                    return true;
                }
            }

            level = -1;
            system = null;
            return false;
        }

        private Dictionary<WeaponSystem, Comparison<WeaponModSheet>> _comparisons;
        private Dictionary<WeaponSystem, Comparison<WeaponModSheet>> Comparisons => _comparisons ?? (_comparisons = new Dictionary<WeaponSystem, Comparison<WeaponModSheet>>());

        public Comparison<WeaponModSheet> GetComparison(WeaponSystem system)
        {
            if (system.IsNull())
                return CreateComparison(null);

            if (_comparisons != null && _comparisons.TryGetValue(system, out var comparison))
                return comparison;

            return Comparisons[system] = CreateComparison(system);
        }

        public Comparison<WeaponModSheet> CreateComparison(WeaponSystem system)
        {
            return (a, b) => 
            {
                return this.Compare(system, a, b);
            };
        }

        public int Compare(WeaponSystem system, WeaponModSheet a, WeaponModSheet b)
        {
            TryGetLevel(system, a, out int levelA);
            TryGetLevel(system, b, out int levelB);

            return levelA.CompareTo(levelB);
        }

        public void Fill(WeaponSystem system, ICollection<WeaponModSheet> mods, int level = 0)
        {
            if (!_entries.TryGetValue(system, out var aoeLevels))
                return;

            switch (level)
            {
                case 3:
                    mods.AddRangeNotNullNoDuplicate(aoeLevels.superior);
                    break;
                case 2:
                    mods.AddRangeNotNullNoDuplicate(aoeLevels.advanced);
                    break;
                case 1:
                    mods.AddRangeNotNullNoDuplicate(aoeLevels.normal);
                    break;
                case 0:
                    mods.AddRangeNotNullNoDuplicate(aoeLevels.superior);
                    mods.AddRangeNotNullNoDuplicate(aoeLevels.advanced);
                    mods.AddRangeNotNullNoDuplicate(aoeLevels.normal);
                break;
            }
        }

        //------NESTED------//
        #region NESTED CLASSES
        [Serializable]
        public class AoeLevels
        {
            public List<WeaponModSheet> normal;
            public List<WeaponModSheet> advanced;
            public List<WeaponModSheet> superior;


            public bool Contains(WeaponModSheet mod)
            {
                return this.normal.Contains(mod)
                    || this.advanced.Contains(mod)
                    || this.superior.Contains(mod);
            }

            public bool TryGetLevel(WeaponModSheet mod, out int level)
            {
                level = -1;
                if (normal.Contains(mod))
                    level = 1;
                else if (advanced.Contains(mod))
                    level = 2;
                else if (superior.Contains(mod))
                    level = 3;
    
                return level > 0;
            }
        }

        [Serializable]
        public class WeaponSystemAoeLevelsPair : Pair<WeaponSystem, AoeLevels>
        {
        }

        [Serializable]
        public class WeaponSystemAoeLevels : SerializedDictionary<WeaponSystem, AoeLevels, WeaponSystemAoeLevelsPair>
        {
        }
        #endregion
    }
}
