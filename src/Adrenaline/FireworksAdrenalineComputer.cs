/*
 * Grants adrenaline for each configured firework entry whose ability the attack has and whose
 * hit-target count reaches the entry's threshold. Entries are checked independently, so several
 * matching entries stack. A matching entry pays either the attacker alone or every attacker
 * gathered recursively from the base attack. Path contexts add nothing.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "FireworksAdrenalineComputer", menuName = "ValleLia/TacticMap/Adrenaline/FireworksAdrenalineComputer")]
    internal class FireworksAdrenalineComputer : AdrenalineComputer
    {
        [Serializable]
        private struct SFireworks
        {
            public Ability ability;
            /// <summary>
            /// Minimum CountTargetsHit value. Zero lets any attack with the ability qualify.
            /// </summary>
            public int requiredTargetsHit;
            public int adrenaline;
            public bool applyToAllAttackers;
        }

        [SerializeField] private List<SFireworks> _fireworks;

        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
            foreach (SFireworks firework in _fireworks)
            {
                if (!attack.HasAbility(firework.ability) || attack.CountTargetsHit() < firework.requiredTargetsHit)
                    continue;
                
                if (firework.applyToAllAttackers)
                {
                    // The pooled attacker list is filled and released once per matching entry.
                    using var pool = attack.GetBase().PoolAttackersRecursive(out List<CharacterInstance> attackers);
                    foreach (var character in attackers)
                        context.Add(character, firework.adrenaline);
                }
                else
                    context.Add(attack.Attacker, firework.adrenaline);
            }
        }
        
        protected override void Compute(AdrenalineContext context, PathContext path)
        {
        }
    }
}
