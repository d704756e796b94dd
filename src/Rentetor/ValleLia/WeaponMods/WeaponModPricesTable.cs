using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.ValleLia.Difficulty;

#if !SERVER && UNITY_EDITOR
using UnityEditor;
using Rentetor.Tools.SelectedAssets.Extensions;
using Rentetor.ValleLia.Vehicles;
#endif

namespace Rentetor.ValleLia.WeaponMods
{
    [CreateAssetMenu(fileName = "WeaponModPricesTable", menuName = "ValleLia/WeaponMods/WeaponModPricesTable")]
    public class WeaponModPricesTable : RentetorScriptableObject
    {

        [Serializable]
        public class SystemEntry
        {
            public WeaponSystem system;
            public PriceRange level1;
            public PriceRange level2;
            public PriceRange level3;

            #region LOGIC
            public Vector2Int GetPriceRange(int level)
            {
                switch (level)
                {
                    case 2: return level2.minMaxPrice;
                    case 3: return level3.minMaxPrice;
                    default: return level1.minMaxPrice;
                }
            }

#if !SERVER && UNITY_EDITOR
            private IEnumerable<WeaponSystem> Systems()
            {
                return SafeEditorUtility.SafeGetAssets<WeaponSystem>()
                    .Where(s => s.SafeHasLabel("PlayerWeaponSystem"));
            }
#endif
            #endregion
        }

        [Serializable]
        public class ModEntry
        {
            public WeaponModSheet mod;
            public WeaponSystem system;
            public PriceRange price;

            #region ODIN_DROP_DOWN
#if !SERVER && UNITY_EDITOR
            private IEnumerable<WeaponSystem> Systems()
            {
                return SafeEditorUtility.SafeGetAssets<WeaponSystem>()
                    .Where(s => s.SafeHasLabel("PlayerWeaponSystem"));
            }

            private IEnumerable<WeaponModSheet> Mods()
            {
                return SafeEditorUtility.SafeGetAssets<WeaponModSheet>();
            }

            [ShowInInspector, ReadOnly]
            private string Level()
            {
                var chainsTable = SafeEditorUtility.GetEditorSingleton<WeaponModDependencyChainsTable>();
                int level = chainsTable.GetLevel(this.system, this.mod);
                return $"lv{level}";
            }
#endif
            #endregion
        }

        [Serializable]
        public class PriceRange
        {
            public Vector2Int minMaxPrice = new Vector2Int(10, 20);
        }

        [Serializable]
        public struct SellFactor
        {
            [SerializeField, Range(0f, 1f)]
            public float factor;
        }



        //------DATA------//
        [SerializeField]
        private WeaponModDependencyChainsTable _chains;
        [SerializeField]
        private List<SystemEntry> _entries;
        [SerializeField]
        private List<SellFactor> _sellFactors;
        [SerializeField]
        private List<ModEntry> _overrides;
        [SerializeField]
        private List<SellFactor> _upgradeReductionFactors;
        [SerializeField]
        private bool _roundSellPriceUp = true;
        [SerializeField]
        private PricesDifficultyTable _difficultyTable;

        //------LOGIC------//
        //PUBLIC
        public bool TryGetBuyingPrice(WeaponModSheet mod, WeaponSystem system, out Vector2Int priceRange)
        {
            if (this.TryGetPriceRange(mod, system, out priceRange))
                return true;

            priceRange = default;
            return false;
        }

        public bool TryGetSellingPrice(WeaponModSheet mod, WeaponSystem system, out int price)
        {
            if(!this.TryGetPriceRange(mod, system, out var priceRange))
            {
                price = 0;
                return false;
            }

            float factor = GetSellFactor(mod, system, _sellFactors);
            float sellPrice = (priceRange.x + priceRange.y) * factor / 2;
            if (_roundSellPriceUp)
                price = Mathf.CeilToInt(sellPrice);
            else
                price = Mathf.FloorToInt(sellPrice);

            return true;
        }

        public bool TryGetPriceRange(WeaponModSheet mod, WeaponSystem system, out Vector2Int priceRange)
        {
            priceRange = default;
            if (mod.IsNull())
                return false;

            if(TryGetOverride(mod, system, out var overrideEntry))
            {
                priceRange = overrideEntry.price.minMaxPrice;
                priceRange = GetModifiedRange(priceRange);
                return true;
            }

            if(TryGetSystemEntry(system, out var entry))
            {
                int level = GetLevel(mod, system);
                priceRange = entry.GetPriceRange(level);
                priceRange = GetModifiedRange(priceRange);
                return true;
            }

            return false;
        }

        public bool TryGetUpgradePriceReduction(WeaponModSheet baseMod, WeaponModSheet mod, WeaponSystem system, out int reduction)
        {
            if (!this.TryGetPriceRange(baseMod, system, out var priceRange))
            {
                reduction = 0;
                return false;
            }

            float factor = GetSellFactor(baseMod, system, _upgradeReductionFactors);
            float sellPrice = (priceRange.x + priceRange.y) * factor / 2;
            if (_roundSellPriceUp)
                reduction = Mathf.CeilToInt(sellPrice);
            else
                reduction = Mathf.FloorToInt(sellPrice);

            return true;
        }

        //--//PRIVATE METHODS
        private bool TryGetSystemEntry(WeaponSystem system, out SystemEntry entry)
        {
            entry = null;
            if (system.IsNull())
                return false;

            foreach(var e in _entries)
            {
                if(e.system == system)
                {
                    entry = e;
                    return true;
                }
            }

            return false;
        }

        private bool TryGetOverride(WeaponModSheet mod, WeaponSystem system, out ModEntry overrideEntry)
        {
            using (PoolOverrides(mod, out var entries, out var defaultOverride))
            {
                foreach(var o in entries)
                {
                    if(o.system == system)
                    {
                        overrideEntry = o;
                        return true;
                    }
                }

                overrideEntry = entries.Count > 0 ? defaultOverride : null;
                return overrideEntry != null;
            }
        }

        private float GetSellFactor(WeaponModSheet mod, WeaponSystem system, List<SellFactor> factorByLevel)
        {
            int level = this.GetLevel(mod, system) - _chains.BaseLevel;
            return factorByLevel.SafeGet(level).factor;
        }

        private PoolableList<ModEntry> PoolOverrides(WeaponModSheet mod, out List<ModEntry> entries, out ModEntry defaultOverride)
        {
            var scope = PoolableList<ModEntry>.Pool(out entries);
            defaultOverride = null;
            foreach(var o in _overrides)
            {
                if(o.mod == mod)
                    entries.Add(o);

                if (o.mod == mod && o.system.IsNull())
                    defaultOverride = o;
            }

            return scope;
        }

        private int GetLevel(WeaponModSheet mod, WeaponSystem system)
        {
            return _chains.GetLevel(system, mod);
        }

        private Vector2Int GetModifiedRange(Vector2Int range)
        {
            if(_difficultyTable.IsNull())
                return range;

            return _difficultyTable.GetModifiedPriceRange(range);
        }
    }
}
