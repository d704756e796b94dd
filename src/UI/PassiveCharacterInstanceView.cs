/*
 * Fills an ability list with an instance's own abilities whose type description contains a
 * keyword, "Passive" by default. Each ability that matches is wrapped in an AbilityContext. The
 * context is marked available, has no requirement, and carries the ability's dependency chain type
 * and type description.
 */
using System;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Abilities.Descriptions;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class PassiveCharacterInstanceView : CharacterInstanceUiElement
    {
        [SerializeField] private string _keywordAbilityType = "Passive";
        [Space]
        [SerializeField] private AbilityDescriptionsTable _descriptionsTable;
        [SerializeField] private AbilityDependencyChainsTable _abilityDependencies;
        [Space]
        [SerializeField] private AbilityList _list;
        
        protected override void SetUp(CharacterInstance instance)
        {
            // A null instance empties the list and ends the setup.
            if (instance.IsNull())
            {
                _list.Clear();
                return;
            }
            
            // result is the same list object the held value returns, so the clear on the next line
            // also empties result before it is refilled in place.
            var result = _list.GetValue;
            _list.GetValue.Clear();
            using (PoolableList<Ability>.Pool(out var abilities))
            {
                instance.FillAbilitiesSelf(abilities);
                foreach (Ability item in abilities)
                {
                    // string.Contains is an ordinal, case-sensitive substring test, so "Passive"
                    // also matches a full type such as "Passive Aura" but not "passive".
                    if (_descriptionsTable.GetTypeDescription(item).fullType.Contains(_keywordAbilityType))
                    {
                        result.Add(GetAbilityContext(instance, item));
                    }
                }
            }
            // The refilled list is handed back through Set.
            _list.Set(result);
        }
        
        private AbilityContext GetAbilityContext(CharacterInstance unit, Ability ability)
        {
            // An ability with no dependency chain gets default(EChainType).
            EChainType type = default;

            if (_abilityDependencies.TryGetDependencyChain(ability, out var chain))
            {
                type = chain.ChainType;
            }
            
            var abilityType = _descriptionsTable.GetTypeDescription(ability);
            return new AbilityContext
            {
                ability = ability,
                available = true,
                requirement = null,
                chainType = type,
                type = abilityType,
            };
        }
    }
}
