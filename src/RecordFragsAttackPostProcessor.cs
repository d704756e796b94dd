/*
 * Records statistics for a finished attack chain into tracked unit data: frags per attack with
 * possible frag combos, killed targets, per-attack damage data, destroyed props, syncs, hits and a
 * party achievement. The coroutine yields while the combo steps run, then performs the remaining
 * records synchronously in a fixed order. Attacks whose attacker is in a vehicle are left out of
 * frags, killed targets and attack data.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "RecordFragsAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/RecordFragsAttackPostProcessor")]
    internal class RecordFragsAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] UnitsTrackedData _unitsData = null;
        [SerializeField] Flow.ComboFlowPostProcessor _comboPostProcessor = null;

        /// <summary>
        /// Starts as a default struct, so both references are null until set in the asset.
        /// </summary>
        [SerializeField] SRalfAchievement _ralfAchievement = new();

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            // The combo coroutines must finish before any later record runs, since each later call
            // only starts once this yield returns.
            yield return Frags(original);
            KilledTargets(original);
            AttackData(original);
            RecordDestructibles(original);
            RecordSyncs(original);
            RecordRalfAchievement(original);
            RecordHits(original);
        }

        private IEnumerator Frags(AttackContext original)
        {
            // Keys are the attacks of the chain and values are their kill counts.
            using (original.PoolEnemiesOrBossKilledPerAttackRecursive(out var dictionary))
            {
                foreach (var kp in dictionary)
                {
                    int frags = kp.Value;
                    AttackContext attack = kp.Key;

                    var attacker = attack.Attacker;
                    // Vehicle attackers get neither frags nor combos; for others the combo attempt
                    // runs even with a zero count, and only the recording is skipped.
                    if (attacker.IsInVehicle()) continue;

                    // Record.
                    if (frags > 0)
                        _unitsData.RecordFrags(attacker, frags);

                    // Combos.
                    yield return _comboPostProcessor.TryAddFragCombo(attack, frags, attacker);
                }
            }
        }

        private void KilledTargets(AttackContext original)
        {
            using (original.PoolUnitsKilledRecursive(out var targets))
            using (original.PoolAttackersRecursive(out var attackers))
            {
                // One count of killed units that the graph marks as targets is credited in full to
                // every non-vehicle attacker. For example, two target kills with three attackers
                // records 2 for each attacker.
                int count = 0;

                foreach (var target in targets)
                    if (original.Graph.IsTarget(target))
                        ++count;

                if (count <= 0) return;

                foreach (var attacker in attackers)
                {
                    if (attacker.IsInVehicle()) continue;

                    _unitsData.RecordKilledTargets(attacker, count);
                }
            }
        }

        private void AttackData(AttackContext original)
        {
            using (original.EnumerateAttacks(out var attacks))
            {
                foreach (var attack in attacks)
                {
                    if (attack.Attacker.IsInVehicle()) continue;

                    var data = GetData(attack);

                    using (attack.PoolTargetsHit(out var targets))
                    using (PoolableList<string>.Pool(out var weaponsId))
                    {
                        foreach (var target in targets)
                        {
                            if (target.TargetType == ETargetType.Destructible) continue;

                            weaponsId.Add(target.UniqueId);

                            // Damage is summed across the whole chain on the target's main entity,
                            // not just from this attack.
                            int damageDone = original.GetDamageDoneOnRecursive(target.GetMainEntity());
                            int totalDamage = target.TotalDamage;
                            // When the HP before the first attack is known, both figures are
                            // capped at it: with 30 HP, 45 done and 50 total, both become 30.
                            if (original.TryGetHpBeforeInitialAttack(target, out int hpBefore))
                            {
                                damageDone = Mathf.Min(damageDone, hpBefore);
                                totalDamage = Mathf.Min(totalDamage, hpBefore);
                            }

                            int surge = 0;
                            // Surge stays 0 unless the target is a character.
                            if (target.TryGetCharacterTarget(out var charTarget))
                                surge = charTarget.Surge;

                            data.SetDamage(target.UniqueId, totalDamage, damageDone, surge);
                        }
                        _unitsData.AddAttack(attack.Owner, data, weaponsId);
                    }
                }
            }
        }

        /// <summary>
        /// Chain-wide counts and damage are read from the base attack, while the Self fields cover
        /// this attack alone. Synchronization is set only for sync members other than the base.
        /// </summary>
        private UnitAttackData GetData(AttackContext attack)
        {
            return new()
            {
                weaponId = attack.Weapon?.Sheet?.UniqueId,

                enemiesHit = attack.GetBase().CountEnemiesOrBossHitRecursive(),
                enemiesHitSelf = attack.CountEnemiesOrBossHit(),
                enemiesKilled = attack.GetBase().CountEnemiesOrBossKilledRecursive(),
                enemiesKilledSelf = attack.CountEnemiesOrBossKilled(),

                specialAction = attack.IsSpecialAction,
                synchronization = attack.IsPartOfSync() && !attack.IsBase(),

                totalDamage = attack.GetBase().GetTotalDamageDoneRecursive(),
                totalDamageSelf = attack.GetTotalDamageDone(),

                damages = new(10),
            };
        }

        private void RecordDestructibles(AttackContext original)
        {
            using (original.PoolTargetsKilledRecursive(out var targets))
            using (PoolableList<Props.Destructible>.Pool(out var props))
            {
                // Several killed targets may share one prop, so props are deduplicated and each is
                // recorded once.
                foreach (var target in targets)
                    props.AddNotNullNoDuplicate(target.Destructible);

                foreach (var prop in props)
                    _unitsData.RecordDestroyed(prop);
            }
        }

        private void RecordSyncs(AttackContext original)
        {
            _unitsData.RecordSyncs(original);
        }

        /// <summary>
        /// Also requires the configured unit to be in the player party and not to be the one who
        /// started the attack.
        /// </summary>
        private void RecordRalfAchievement(AttackContext original)
        {
            // Only for sync special actions.
            if (!original.IsPathAndAttackSpecialAction
             || !original.IsPartOfSync()
             || !_ralfAchievement.playerParty.TryGetUnit(_ralfAchievement.ralf, out var ralf)
             || original.Attacker == ralf)
                return;

            using (original.PoolTargetsKilledPerAttackRecursive(out var dictionary))
            {
                foreach (var kp in dictionary)
                {
                    // Keys are killed targets and values are the attacks that killed them. One
                    // record is made per enemy that the unit itself killed while that enemy's
                    // previous node was at distance 1 from the unit's current node.
                    if (kp.Value.Attacker != ralf
                     || ! kp.Key.IsEnemy(out var enemy)
                     || enemy.PreviousNode.Distance(ralf.CurrentNode) != 1)
                        continue;

                    _unitsData.RecordRalfAchievement();
                }
            }
        }

        private void RecordHits(AttackContext original)
        {
            _unitsData.RecordHits(original);
        }

        [Serializable]
        private struct SRalfAchievement
        {
            public CharacterParty playerParty;
            public CharacterSheet ralf;
        }
    }
}
