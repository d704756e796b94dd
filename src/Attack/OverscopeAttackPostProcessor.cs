/*
 * Grants one bonus action to the attacker of each enumerated attack that has a configured ability
 * and hits enough targets. Qualifying attacks are found up front in PostProcess, so no coroutine
 * is made when none qualify. Run then starts all the grants together and waits for every one of
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using Coroutines = Rentetor.Helpers.Coroutines;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "OverscopeAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/OverscopeAttackPostProcessor")]
    internal class OverscopeAttackPostProcessor : AttackPostProcessor
    {
        [System.Serializable]
        private struct SEntry
        {
            public Ability ability;
            public int minimumHit;
        }

        [SerializeField] private List<SEntry> _entries;

        [SerializeField] private ApplyBonusAction _applyBonusAction;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            using (attack.EnumerateAttacks(out var attacks))
            {
                var bonusDict = PoolableDictionary<AttackContext, SEntry>.Pool(out var allBonuses);

                foreach (var attackContext in attacks)
                {
                    foreach (var entry in _entries)
                    {
                        // The first matching entry wins for each attack. Example: with minimumHit
                        // 3, an attack that hits 2 targets gets nothing, while one that hits 3
                        // qualifies.
                        if (attackContext.HasAbility(entry.ability) && attackContext.CountTargetsHit() >= entry.minimumHit)
                        {
                            allBonuses[attackContext] = entry;
                            break;
                        }
                    }
                }

                if (allBonuses.IsNullOrEmpty())
                {
                    bonusDict.Free();
                    postProcess = null;
                    return false;
                }

                // The pooled dictionary passes to Run, which disposes it when done; it is freed
                // here only on the empty path.
                postProcess = Run(bonusDict);
                return true;
            }
        }

        private IEnumerator Run(PoolableDictionary<AttackContext, SEntry> attacks)
        {
            using (attacks)
            {
                using (var co = PoolableList<Coroutines.WaitForRentetorCoroutine>.Pool(out var list))
                {
                    foreach (var attack in attacks.Dictionary)
                    {
                        // The dictionary is keyed by attack, so an attacker with two qualifying
                        // attacks is granted twice.
                        _applyBonusAction.AddBonusAction(attack.Key.Attacker, 1, attack.Value.ability).StartAndAddRoutine(list); 
                    }

                    yield return list.WaitForRoutines();
                }
            }
        }
    }
}
