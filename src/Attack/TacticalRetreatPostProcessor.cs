/*
 * Grants bonus movement points to attackers whose attack killed enemies or bosses, provided three
 * conditions hold. The attack must have hit at least one actual or destroyed target. It must carry
 * a configured ability whose weapon systems include the weapon's system. And it must have reached
 * range.y. The per-attack kill mapping is walked, so every attack listed there is judged on its
 * own, and each bonus is awaited in turn. TryGetAbilityBonus matches on the ability alone,
 * ignoring weapon systems.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "TacticalRetreatPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/TacticalRetreatPostProcessor")]
    public class TacticalRetreatPostProcessor : AttackPostProcessor
    {
        [SerializeField] private ApplyBonusMovement _applyBonus = null;
        [SerializeField] private List<BonusMovementByAbility> _abilityBonus = null;

        /// <summary>
        /// Returns the first entry in list order whose ability matches, or null and false.
        /// </summary>
        internal bool TryGetAbilityBonus(Ability ability, out BonusMovementByAbility bonus)
        {
            foreach (var abilityBonus in _abilityBonus)
            {
                if (ability == abilityBonus.Ability)
                {
                    bonus = abilityBonus;
                    return true;
                }
            }
            bonus = null;
            return false;
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            // Maps each attack to its count of enemies or bosses killed; the pool is disposed when
            // the coroutine ends.
            using var pool = original.PoolEnemiesOrBossKilledPerAttackRecursive(out var mapping);
            foreach (var killedPerAttack in mapping)
            {
                var killed = killedPerAttack.Value;
                var attack = killedPerAttack.Key;
                var attacker = attack.Attacker;
                if (killed > 0 && PostProcess(attack, out BonusMovementByAbility retreatEffect))
                {
                    yield return _applyBonus.AddBonusMovementFeedback(attacker, retreatEffect.BonusMovementPoints, retreatEffect.Ability);
                }
            }
        }

        private bool PostProcess(AttackContext attack, out BonusMovementByAbility bonus)
        {
            var filters = attack.TargetsContext;
            // An attack with no actual and no destroyed targets gets no bonus.
            if (filters.GetTargetsCount(TargetsContext.ETargetFilter.ActualOnly) + filters.GetTargetsCount(TargetsContext.ETargetFilter.Destroyed) == 0)
            {
                bonus = null;
                return false;
            }

            // The range condition is only checked once a bonus entry is found.
            return TryGetValidBonus(attack, out bonus) && TryRangeCondition(attack);
        }

        private bool TryGetValidBonus(AttackContext attack, out BonusMovementByAbility bonus)
        {
            // An entry whose WeaponSystems list is empty never matches here, since Contains finds
            // nothing in it.
            var system = attack.Weapon.Sheet.System;
            foreach (var abilityBonus in _abilityBonus)
            {
                if (attack.HasAbility(abilityBonus.Ability) && abilityBonus.WeaponSystems.Contains(system))
                {
                    bonus = abilityBonus;
                    return true;
                }
            }
            bonus = null;
            return false;
        }

        /// <summary>
        /// Requires a distance of exactly range.y. For example, with range (1, 3) a target at
        /// distance 3 qualifies, and one at 2 does not.
        /// </summary>
        private bool TryRangeCondition(AttackContext attack)
        {
            Node origin = attack.Origin;
            Vector2Int range = attack.Range;

            // On ne regarde pas si il y a le nombre de candidats souhaités, ça été check si on a pu valider l'attaque
            if (attack.AoeContext.Nodes.Count > 1)
            {
                // For an area attack covering more than one node, only the pivot's distance from
                // the origin counts.
                Node pivot = attack.Pivot;
                return origin.Distance(pivot) == range.y;
            }

            // Otherwise actual and destroyed targets are pooled together, and any one at exactly
            // range.y is enough.
            using var pool = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.ActualOnly);
            attack.TargetsContext.FillTargets(pool, TargetsContext.ETargetFilter.Destroyed);

            foreach (var target in pool)
            {
                var node = target.GetNode();
                if (origin.Distance(node) == range.y) { pool.Free(); return true; }
            }
            return false;
        }

        /// <summary>
        /// Serialized config entry pairing an ability and weapon systems with the movement points
        /// to grant; it is also used by TrevorTacticalRetreatAttackPostProcessor.
        /// </summary>
        [System.Serializable]
        public class BonusMovementByAbility
        {
            [SerializeField] public Ability Ability;
            [SerializeField] public List<WeaponSystem> WeaponSystems;
            [SerializeField] public int BonusMovementPoints = 1;
            [SerializeField] public string FeedbackText;
        }
    }
}
