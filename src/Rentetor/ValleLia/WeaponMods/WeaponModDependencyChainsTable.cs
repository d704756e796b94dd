using System;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.Generic;
using Rentetor.ValleLia.Weapons;

#if !SERVER && UNITY_EDITOR
using System.Linq;
using UnityEditor;
using Rentetor.Tools.SelectedAssets;
using Rentetor.Tools.SelectedAssets.Extensions;
#endif

namespace Rentetor.ValleLia.WeaponMods
{
    [Serializable]
    public class DependencyChain : IComparable<DependencyChain>
    {
        [SerializeField]
        private List<WeaponModSheet> _mods;
        [SerializeField]
        private SerializedDictionary<Weapons.WeaponSystem, int> _prices;
        [SerializeField]
        private int _startLevel = 1;

        #region GETTERS/SETTERS
        public List<WeaponModSheet> Mods => _mods;
        public int StartLevel
        {
            get => _startLevel;
            set => _startLevel = value;
        }
        #endregion

        public override string ToString()
        {
            return $"{_mods.SafeGet(0)} Chain";
        }

        public int CompareTo(DependencyChain other)
        {
            return this.ToString().CompareTo(other.ToString());
        }

        public bool TryGetPrice(Weapons.WeaponSystem system, out int price)
        {
            if (system.IsNull())
            {
                price = 0;
                return false;
            }

            return _prices.TryGetValue(system, out price);
        }
    }

    [CreateAssetMenu(fileName = "WeaponModDependencyChainsTable", menuName = "ValleLia/WeaponMods/WeaponModDependencyChainsTable")]
    public class WeaponModDependencyChainsTable : RentetorScriptableObject
    {
        [SerializeField]
        private WeaponModAoeOverrideTable _aoeOverrides;
        [SerializeField]
        private int _baseLevel = 1;
        [SerializeField]
        private List<DependencyChain> _entries;

        //------GETTERS------//
        public int BaseLevel => _baseLevel;

        //------LOGIC------//
        public bool TryGetDependencyChain(WeaponModSheet mod, out DependencyChain chain)
        {
            for (int i = 0, count = _entries.Count; i < count; i++)
            {
                if (_entries[i].Mods.Contains(mod))
                {
                    chain = _entries[i];
                    return true;
                }
            }

            chain = null;
            return false;
        }

        public PoolableList<DependencyChain> PoolAllDependencyChains(WeaponModSheet mod, out List<DependencyChain> chains)
        {
            var scope = PoolableList<DependencyChain>.Pool(out chains);
            for (int i = 0, count = _entries.Count; i < count; i++)
            {
                if (_entries[i].Mods.Contains(mod))
                    chains.Add(_entries[i]);
            }

            return scope;
        }

        public bool TryGetRequirement(WeaponModSheet requested, out WeaponModSheet requirement)
        {
            if(!this.TryGetDependencyChain(requested, out var chain))
            {
                requirement = null;
                return false;
            }

            int index = chain.Mods.IndexOf(requested);
            if (index > 0)
            {
                requirement = chain.Mods[index - 1];
                if (requirement == null)
                {
                    Debug.LogError($"Configuration error in {name} {chain}!", this);
                    return false;
                }

                return true;
            }


            requirement = null;
            return false;
        }

        public int GetLevel(WeaponModSheet mod)
        {
            if(_aoeOverrides.TryGet(mod, out var system, out int aoeLevel))
            {
                Debug.LogWarning($"The aoe mod {mod.GetName()} need the System to get the level properly\nIt will use the {system} to determine the level = {aoeLevel}", _aoeOverrides);
                return aoeLevel;
            }

            return this.GetLevel(null, mod);
        }

        public int GetLevel(WeaponSystem system, WeaponModSheet mod)
        {
            if (_aoeOverrides.TryGetLevel(system, mod, out var level))
                return level;

            if (!TryGetDependencyChain(mod, out var chain))
                return _baseLevel;

            int startLevel = chain.StartLevel;
            level = chain.Mods.IndexOf(mod) + startLevel;
            level = Mathf.Clamp(level, startLevel, chain.Mods.Count + startLevel);
            return level;
        }
    }
}
