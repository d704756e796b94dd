/*
 * Runs configured status entries after an attack. Every attack in the chain is checked against
 * every entry, and when the type matches, the units the entry picks (targets hit or the attacker)
 * that hold the status get AddStatus with toggle off.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "RemoveStatusAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/RemoveStatusAttackPostProcessor")]
    internal class RemoveStatusAttackPostProcessor : AttackPostProcessor
    {
        public enum ERemoveFrom { Target, User }
        public enum EAttackType { Any, Standard, SpecialAction, Synchronization }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            using (original.EnumerateAttacks(out var attacks))
            {
                foreach (var attack in attacks)
                    foreach (var entry in _entries)
                        Perform(attack, entry);
            }
            yield break;
        }

        private void Perform(AttackContext attack, SEntry entry)
        {
            if (! CheckType(attack, entry))
                return;

            using (PoolUnits(attack, entry, out var units))
            {
                foreach (var unit in units)
                {
                    if (unit.HasStatus(entry.status))
                        unit.AddStatus(entry.status, toggle: false);
                }
            }
        }

        private bool CheckType(AttackContext attack, SEntry entry)
        {
            // A special action matches only SpecialAction entries. For other attacks, Standard and
            // Synchronization compare the attack's own type, SpecialAction never matches, and Any
            // matches all; for example, a non-special sync attack passes only Any and
            // Synchronization entries.
            if (attack.IsSpecialAction)
                return entry.attackType == EAttackType.SpecialAction;

            switch (entry.attackType)
            {
                case EAttackType.Standard: 
                    return attack.AttackType == TacticMap.EAttackType.Standard;
                case EAttackType.Synchronization: 
                    return attack.AttackType == TacticMap.EAttackType.Synchronization;
                case EAttackType.SpecialAction:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns a pooled list that the caller must dispose. For targets, the hit list is freed
        /// on return while units stays in its own pool; in the user case, units holds the attacker
        /// alone.
        /// </summary>
        private PoolableList<CharacterInstance> PoolUnits(AttackContext attack, SEntry entry, out List<CharacterInstance> units)
        {
            switch (entry.removeFrom)
            {
                case ERemoveFrom.Target: 
                    using (attack.PoolTargetsHit(out var targets))
                        return targets.PoolUnits(out units); 
                default:
                    var poolable = PoolableList<CharacterInstance>.Pool(out units);
                    units.Add(attack.Attacker);
                    return poolable;
            }
        }

        /// <summary>
        /// Each entry is applied to each attack of the chain, in list order.
        /// </summary>
        [SerializeField] List<SEntry> _entries;

        [Serializable]
        private struct SEntry
        {
            public Status status;
            public ERemoveFrom removeFrom;
            public EAttackType attackType;
        }
    }
}
