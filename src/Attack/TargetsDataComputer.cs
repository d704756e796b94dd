/*
 * Captures, per character, the statuses held and the HP left before an attack chain, along with
 * the statuses that chain is expected to apply. TargetsDataComputer fills this for every target
 * hit, recursively, in both the attack's own context and its base attack's context. For each unit
 * the first recorded snapshot is kept, so later nested attacks do not overwrite it. Reset releases
 * the pooled lists and empties every map.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class TargetsDataContext
    {
        /// <summary>
        /// The pooled lists stored here are owned by this context and released in Reset.
        /// </summary>
        private Dictionary<CharacterInstance, PoolableList<Status>> _statuses;
        private Dictionary<CharacterInstance, int> _hpBeforeInitialAttack;
        
        private Dictionary<CharacterInstance, PoolableList<Status>> _appliedStatuses;

        /// <summary>
        /// Each map is created on first access with capacity 100.
        /// </summary>
        private Dictionary<CharacterInstance, PoolableList<Status>> Statuses => _statuses 
            ??= new Dictionary<CharacterInstance, PoolableList<Status>>(100);
        private Dictionary<CharacterInstance, int> HpBeforeInitialAttack => _hpBeforeInitialAttack 
            ??= new Dictionary<CharacterInstance, int>(100);
        private Dictionary<CharacterInstance, PoolableList<Status>> AppliedStatuses => _appliedStatuses 
            ??= new Dictionary<CharacterInstance, PoolableList<Status>>(100);

        /// <summary>
        /// Gives 0 both when no snapshot exists and when the snapshot is empty.
        /// </summary>
        public int StatusesCountBeforeAttack(CharacterInstance unit)
        {
            if (Statuses.TryGetValue(unit, out var statuses))
            {
                return statuses.List.Count;
            }

            return 0;
        }
        
        public int StatusesCountBeforeAttack(Target target)
        {
            if (target.TryGetCharacterTarget(out var unit))
            {
                return StatusesCountBeforeAttack(unit);
            }

            return 0;
        }

        public bool HadStatus(Target target, Status status)
        {
            return target.TryGetCharacterTarget(out var unit) 
                   && Statuses.TryGetValue(unit, out var statuses) 
                   && statuses.List.Contains(status);
        }

        /// <summary>
        /// hp is -1 whenever the target is not a character or has no recorded value.
        /// </summary>
        public bool TryGetHpBeforeInitialAttack(Target target, out int hp)
        {
            if (!target.TryGetCharacterTarget(out var unit) || !HpBeforeInitialAttack.TryGetValue(unit, out hp))
            {
                hp = -1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Non-character targets are ignored.
        /// </summary>
        public void Add(Target target, AttackContext attack)
        {
            if (!target.TryGetCharacterTarget(out var unit))
            {
                return;
            }
            
            // Only the first snapshot per unit is stored; later calls leave it unchanged.
            if (!Statuses.ContainsKey(unit))
            {
                Statuses[unit] = target.PoolStatuses(out _);
            }

            if (!HpBeforeInitialAttack.ContainsKey(unit))
            {
                // Damage that earlier attacks will deal is subtracted without clamping. Example:
                // HP 20 with 8 pending damage records 12, and 25 pending damage would record -5.
                var futureDamage = attack.GetFutureDamageByPreviousAttacksOn(unit);
                var hp = unit.HP - futureDamage;
                HpBeforeInitialAttack[unit] = hp;
            }
        }

        /// <summary>
        /// Merges the previewed statuses into the unit's expected list, skipping nulls and
        /// duplicates, and keeps them until Reset.
        /// </summary>
        public void Preview(CharacterInstance unit, List<Status> statuses)
        {
            if (!AppliedStatuses.TryGetValue(unit, out var expectedStatuses))
            {
                expectedStatuses = PoolableList<Status>.Pool();
                AppliedStatuses[unit] = expectedStatuses;
            }
            expectedStatuses.List.AddRangeNotNullNoDuplicate(statuses);
        }
        
        /// <summary>
        /// Returns a fresh pooled copy, so the caller can change or release it without touching the
        /// snapshot.
        /// </summary>
        public PoolableList<Status> PoolStatusesBeforeAttack(CharacterInstance unit, out List<Status> statuses)
        {
            var pool = PoolableList<Status>.Pool(out statuses);
            
            if (Statuses.TryGetValue(unit, out var concrete))
            {
                statuses.AddRange(concrete.List);
            }

            return pool;
        }
        
        /// <summary>
        /// Also a pooled copy, empty when nothing was previewed for the unit.
        /// </summary>
        public PoolableList<Status> PoolExpectedAddedStatuses(CharacterInstance unit, out List<Status> statuses)
        {
            var pool = PoolableList<Status>.Pool(out statuses);
            
            if (AppliedStatuses.TryGetValue(unit, out var p))
            {
                statuses.AddRange(p.List);
            }

            return pool;
        }

        /// <summary>
        /// AppliedStatuses is cleared here as well.
        /// </summary>
        public void Reset()
        {
            // The two status maps hold pooled lists and go through FreeValuesAndClear; the HP map
            // holds only ints.
            Statuses.FreeValuesAndClear();
            HpBeforeInitialAttack.Clear();
            AppliedStatuses.FreeValuesAndClear();
        }
    }
    
    [CreateAssetMenu(fileName = "TargetsDataComputer", menuName = "ValleLia/TacticMap/Attack/TargetsDataComputer")]
    public class TargetsDataComputer : AttackComputer
    {
        [SerializeField] private ApplyStatusAttackPostProcessor _applyStatusAttack;
        [SerializeField] private ApplyAdrenaline _applyAdrenaline;

        /// <summary>
        /// The dodge gain cache is cleared unless the base attack is a special action.
        /// </summary>
        protected override void Compute(AttackContext attack)
        {
            if (!attack.GetBase().IsSpecialAction)
            {
                _applyAdrenaline.ClearDodgeGainCache();
            }
            
            using var _ = attack.PoolTargetsHitRecursive(out var targetsHit);
            var baseContext = attack.GetBase();
            foreach (var target in targetsHit)
            {
                // Recording into both contexts keeps the base context's values from the first
                // attack in the chain that hit the unit. When the attack is its own base, the
                // second call finds existing entries and does nothing.
                attack.TargetsDataContext.Add(target, attack);
                baseContext.TargetsDataContext.Add(target, attack);

                if (target.TryGetCharacterTarget(out var unit))
                {
                    // The pooled preview list is released at the end of each iteration; Preview
                    // copies its items first.
                    using var __ = _applyStatusAttack.PreviewStatuses(attack, unit, out var statuses);
                    attack.TargetsDataContext.Preview(unit, statuses);
                }
            }
        }
    }
}
