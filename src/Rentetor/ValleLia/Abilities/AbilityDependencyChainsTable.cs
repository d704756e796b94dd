using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// The chains of abilities that unlock one after the other.
    /// </summary>
    [CreateAssetMenu(fileName = "AbilityDependencyChainsTable", menuName = "ValleLia/Abilities/AbilityDependencyChainsTable")]
    public class AbilityDependencyChainsTable : RentetorScriptableObject
    {
        /// <summary>
        /// Abilities in unlock order, with the kind of chain they form.
        /// </summary>
        [Serializable]
        public class DependencyChain
        {
            [SerializeField] private List<Ability> _abilities = new List<Ability>();
            [SerializeField] private EChainType _chainType = EChainType.Chained;

            public List<Ability> Abilities => _abilities;
            public EChainType ChainType => _chainType;
        }

        [SerializeField] private List<DependencyChain> _entries = new List<DependencyChain>();

        /// <summary>
        /// The first chain that holds the ability.
        /// </summary>
        public bool TryGetDependencyChain(Ability ability, out DependencyChain chain)
        {
            foreach (var entry in _entries)
            {
                if (entry.Abilities.Contains(ability))
                {
                    chain = entry;
                    return true;
                }
            }

            chain = null;
            return false;
        }
    }
}
