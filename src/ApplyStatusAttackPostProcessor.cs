/*
 * Decides and applies the statuses an attack hands out, using an inspector map from ability to
 * status settings. An entry not marked onTarget is found on the attacker's unit and weapon
 * abilities and goes onto the attack's targets. An entry marked onTarget is found on a target's
 * own abilities and goes onto that target. The per-target CanApply rule is shared by the preview,
 * the prediction in ApplyStatus and the application in Run. After an attack has executed,
 * HasAppliedAnyStatus compares the target's statuses before and after, and asks the tracked unit
 * data who added the new ones.
 */
using Rentetor.Attributes;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "ApplyStatusAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/ApplyStatusAttackPostProcessor")]
    internal class ApplyStatusAttackPostProcessor : AttackPostProcessor
    {
        [Serializable]
        private class AbilitySStatus : Pair<Ability, SStatus> { }
        [Serializable]
        private class SerializedAbilitySStatusDictionary : SerializedDictionary<Ability, SStatus, AbilitySStatus> { }

        [Serializable]
        private class AbilityStatus : Pair<Ability, Status> { }
        [Serializable]
        private class SerializedAbilityStatusDictionary : SerializedDictionary<Ability, Status, AbilityStatus> { }

        [Serializable]
        [DrawChildProperty("status")]
        private struct SStatus
        {
            public Status status;
            public bool onTarget;
            public bool cumulate;
            public bool timed;
            public bool invalidForPlayers;
        }

        /// <summary>
        /// Read only in Apply, where it sets the timer length for timed statuses.
        /// </summary>
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private UnitsTrackedData _unitsData;
        /// <summary>
        /// Per-ability flag: when set, the status only goes on targets that the attack damages.
        /// </summary>
        [SerializeField] private AbilityRequireDamageDoneTable _requiresDamageDone;
        /// <summary>
        /// Keyed by ability; an ability with no entry gives no status.
        /// </summary>
        [SerializeField] private SerializedAbilitySStatusDictionary _statuses;

        /// <summary>
        /// Answers whether this attack gives the target a status, without applying anything. Before
        /// execution it predicts from the rules. Afterwards it checks what really changed, so
        /// misses and the damage actually dealt are reflected.
        /// </summary>
        public bool ApplyStatus(AttackContext attack, CharacterInstance target)
        {
            // A null attack, a null target or a unit the attack does not target all give false.
            if (attack == null || target.IsNull() || !attack.IsTarget(target)) return false;
            if (attack.HasBeenExecuted)
            {
                return HasAppliedAnyStatus(attack, target);
            }

            using (PoolableList<CharacterInstance>.Pool(out var targets))
            using (PoolableHashSet<Ability>.Pool(out var attackerAbilities))
            {
                // A one-element list lets the single target go through the same list-based
                // CanApply that PostProcess uses, which also covers this target's onTarget
                // abilities.
                targets.Add(target);
                attack.Attacker.FillUnitAndWeaponAbilities(attackerAbilities);
                return CanApply(attack, attackerAbilities, targets);
            }

        }

        /// <summary>
        /// Lists only the attacker-side statuses, without onTarget entries, that would land on this
        /// target, each at most once. The pooled handle is returned so the caller owns it:
        /// disposing it gives statuses back to the pool.
        /// </summary>
        public PoolableList<Status> PreviewStatuses(AttackContext attack, CharacterInstance target, out List<Status> statuses)
        {
            using (PoolableHashSet<Ability>.Pool(out var attackerAbilities))
            {
                attack.Attacker.FillUnitAndWeaponAbilities(attackerAbilities);
                var result = PoolableList<Status>.Pool(out statuses);
                foreach (var ability in attackerAbilities)
                {
                    bool requiresDamage = _requiresDamageDone.GetRequiresDamageDone(ability);
                    if (TryGetStatus(ability, out var sStatus) && !sStatus.onTarget && CanApply(attack, requiresDamage, target, sStatus))
                    {
                        statuses.AddNotNullNoDuplicate(sStatus.status);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Returns true only for an executed attack, a non-null unit and a target of that attack.
        /// </summary>
        public bool HasAppliedAnyStatus(AttackContext attack, CharacterInstance unit)
        {
            if (!attack.HasBeenExecuted || unit.IsNull() || !attack.IsTarget(unit)) return false;
            using var poolBefore = attack.PoolStatusesBeforeAttack(unit, out var beforeStatuses);

            using var poolAfter = unit.PoolStatuses(out var afterStatuses);
            using var poolActualStatuses = PoolableList<Status>.Pool(out var actualStatuses);
            // Statuses present after the attack, minus those recorded before it, leaves the ones
            // gained during it. For example, before {A} and after {A, B} gives {B}.
            actualStatuses.AddRangeNotNullNoDuplicate(afterStatuses);
            actualStatuses.RemoveRange(beforeStatuses);

            foreach (var status in actualStatuses)
            {
                // A gained status counts only if the tracked data credits this attacker, so a
                // status that another unit added is ignored.
                if (_unitsData.WasAddedBy(attack.Attacker, unit, status)) return true;
            }

            return false;
        }

        /// <summary>
        /// Gives no routine when there are no actual targets or no status could land, so the list
        /// skips this step.
        /// </summary>
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            using (PoolableList<CharacterInstance>.Pool(out var actualTargets))
            {
                attack.FillTargets(actualTargets, TargetsContext.ETargetFilter.ActualOnly);
                if (actualTargets.Count == 0) return false;
                using (PoolableHashSet<Ability>.Pool(out var attackerAbilities))
                {
                    attack.Attacker.FillUnitAndWeaponAbilities(attackerAbilities);

                    if (!CanApply(attack, attackerAbilities, actualTargets)) return false;

                    // Run contains no yield, so calling it applies every status right here and
                    // returns null; postProcess ends up null while the method still reports true.
                    // Run takes over the two pooled lists passed to it and disposes them.
                    postProcess = Run(attack, attackerAbilities.Pool(), actualTargets.Pool());
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one status could land. It checks attacker-side entries against
        /// any target first, then each target's own onTarget entries against that target only.
        /// </summary>
        private bool CanApply(AttackContext attack, HashSet<Ability> attackerAbilities, List<CharacterInstance> targets)
        {
            foreach (var ability in attackerAbilities)
            {
                bool requiresDamage = _requiresDamageDone.GetRequiresDamageDone(ability);
                if (TryGetStatus(ability, out var sStatus) && !sStatus.onTarget && CanApply(attack, requiresDamage, targets, sStatus))
                {
                    return true;
                }
            }

            foreach (var target in targets)
            {
                using var pActualTargetAbilities = target.PoolAbilities(out var actualTargetAbilities);
                foreach (var ability in actualTargetAbilities)
                {
                    if (!TryGetStatus(ability, out var sStatus) || !sStatus.onTarget) continue;

                    bool requiresDamage = _requiresDamageDone.GetRequiresDamageDone(ability);
                    if (CanApply(attack, requiresDamage, target, sStatus)) return true;
                }
            }
            return false;
        }

        private bool CanApply(
            AttackContext attack,
            bool requiresDamage,
            List<CharacterInstance> targets,
            SStatus status)
        {
            foreach (var target in targets)
            {
                if (CanApply(attack, requiresDamage, target, status)) return true;
            }

            return false;
        }

        /// <summary>
        /// The per-target rule that every path shares. Player units are refused for
        /// invalidForPlayers, and undamaged targets are refused when damage is required. A status
        /// the target already has is refused unless cumulate is set.
        /// </summary>
        private bool CanApply(
            AttackContext attack,
            bool requiresDamage,
            CharacterInstance target,
            SStatus status)
        {
            if (status.invalidForPlayers && target.IsPlayer()) return false;

            if (requiresDamage && !attack.ReceivesDamage(target)) return false;

            if (status.cumulate) return true;
            return !target.HasStatus(status.status);
        }

        /// <summary>
        /// Makes the same two passes as CanApply, but applies instead of testing. Apply re-checks
        /// each target, so a status whose rule fails on one target still lands on the others.
        /// </summary>
        private IEnumerator Run(AttackContext attack, PoolableList<Ability> abilities, PoolableList<CharacterInstance> targets)
        {
            using (abilities)
                using (targets)
                {
                    foreach (var ability in abilities.List)
                    {
                        bool requiresDamage = _requiresDamageDone.GetRequiresDamageDone(ability);
                        if (TryGetStatus(ability, out var sStatus) && !sStatus.onTarget)
                        {
                            Apply(attack, requiresDamage, targets.List, sStatus);
                        }
                    }

                    foreach (var target in targets.List)
                    {
                        using var pActualTargetAbilities = target.PoolAbilities(out var actualTargetAbilities);
                        foreach (var ability in actualTargetAbilities)
                        {
                            if (!TryGetStatus(ability, out var sStatus) || !sStatus.onTarget) continue;

                            bool requiresDamage = _requiresDamageDone.GetRequiresDamageDone(ability);
                            Apply(attack, requiresDamage, target, sStatus);
                        }
                    }

                    return null;
                }
        }


        private void Apply(
            AttackContext attack,
            bool requiresDamage,
            List<CharacterInstance> targets,
            SStatus status)
        {
            foreach (var target in targets)
            {
                Apply(attack, requiresDamage, target, status);
            }
        }

        private void Apply(
            AttackContext attack,
            bool requiresDamage,
            CharacterInstance target,
            SStatus status)
        {
            if (!CanApply(attack, requiresDamage, target, status)) return;

            if (!status.timed)
            {
                // Untimed statuses are added as a toggle with no timer.
                target.AddStatus(attack.Attacker, status.status, toggle: true);
            }
            else
            {
                // Timed statuses get 1 when added during the player's turn and 2 otherwise.
                int timer = _flow.IsPlayerTurn ? 1 : 2;
                target.AddStatus(attack.Attacker, status.status, timer);
            }
        }

        /// <summary>
        /// Lookup into _statuses; on a miss, status is left at its default value.
        /// </summary>
        private bool TryGetStatus(Ability ability, out SStatus status)
        {
            if (_statuses.TryGetValue(ability, out status)) return true;
            return false;
        }
    }
}
