using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Props;
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Missions;
using Rentetor.Tools;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public static class AttackContextExtensions
    {
        /// <summary>
        /// An attack counts as an explosion when its weapon suffix equals "grenade", compared
        /// ordinally and ignoring case, so "Grenade" and "GRENADE" also match; a null attack
        /// returns false.
        /// </summary>
        public static bool IsExplosion(this AttackContext attack)
        {
            if (attack == null) return false;

            return attack.AttackWeaponSuffix.Equals("grenade", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A selection can be confirmed only when ValidSelection passes and at least one target is
        /// registered. Because ValidSelection handles a null attack first, the &amp;&amp;
        /// short-circuits before TargetsContext is read.
        /// </summary>
        public static bool CanValidate(this AttackContext attack)
        {
            return attack.ValidSelection()
                   && attack.TargetsContext.GetTargetsCount() > 0;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: the attack exists, has an attacker
        /// and a pivot, the attacker accepts this attack through CanAttack, and the pivot lies
        /// among the range nodes. A pivot that is set but outside the range therefore makes the
        /// selection invalid.
        /// </summary>
        public static bool ValidSelection(this AttackContext attack)
        {
            return attack != null
                && attack.Attacker.IsNotNull()
                && attack.Pivot != null
                && attack.Attacker.CanAttack(attack)
                && attack.RangeContext.Nodes.Contains(attack.Pivot);
        }

        /// <summary>
        /// Follows the BaseAttack links until reaching an attack that has none, and returns that
        /// root. For a chain C → B → A where A has no BaseAttack, calling this on C returns A; an
        /// attack with no base returns itself.
        /// </summary>
        public static AttackContext GetBase(this AttackContext attack)
        {
            if (attack == null) return null;

            AttackContext next = attack;
            while (next.BaseAttack != null)
            {
                next = next.BaseAttack;
            }
            return next;
        }

        /// <summary>
        /// True only for a non-null attack with no BaseAttack, which is the same attack GetBase
        /// would return for it.
        /// </summary>
        public static bool IsBase(this AttackContext attack)
        {
            return attack != null && attack.BaseAttack == null;
        }

        /// <summary>
        /// Each link is null-checked, so a missing attack, RangeContext or node list gives false
        /// rather than an exception.
        /// </summary>
        public static bool IsNodeInRange(this AttackContext attack, Node target)
        {
            return attack?.RangeContext?.Nodes != null && attack.RangeContext.Nodes.Contains(target);
        }

        /// <summary>
        /// Replaces only the first AOE node equal to from, then returns. If from appears more than
        /// once, the later copies stay; if it is absent, the list does not change.
        /// </summary>
        public static void SwapNode(this AttackContext attack, Node from, Node to)
        {
            // The count is read once before the loop; this is safe because the loop only assigns
            // entries and never adds or removes them.
            for (int i = 0, count = attack.AoeContext.Nodes.Count; i < count; i++)
            {
                if (attack.AoeContext.Nodes[i] == from)
                {
                    attack.AoeContext.Nodes[i] = to;
                    return;
                }
            }
        }

        /// <summary>
        /// Collects the distinct non-null pivots of every attack in the list into a pooled list, in
        /// the order the attacks are given.
        /// </summary>
        public static PoolableList<Node> PoolPivots(this List<AttackContext> attacks, out List<Node> pivots)
        {
            var poolableList = PoolableList<Node>.Pool(out pivots);

            foreach (AttackContext attack in attacks)
            {
                pivots.AddNotNullNoDuplicate(attack.Pivot);
            }

            return poolableList;
        }
        
        /// <summary>
        /// Unions the AOE nodes of every listed attack into one pooled list, dropping nulls and
        /// nodes already gathered from earlier attacks.
        /// </summary>
        public static PoolableList<Node> PoolAoeNodes(this List<AttackContext> attacks, out List<Node> aoeNodes)
        {
            var poolableList = PoolableList<Node>.Pool(out aoeNodes);

            foreach (AttackContext attack in attacks)
            {
                aoeNodes.AddRangeNotNullNoDuplicate(attack.AoeContext.Nodes);
            }

            return poolableList;
        }

        /// <summary>
        /// Returns null when the attack, its graph or its pivot is missing; otherwise asks the
        /// graph which room holds the pivot node.
        /// </summary>
        public static TacticMapRoom GetPivotRoom(this AttackContext attack)
        {
            if (attack == null || attack.Graph == null || attack.Pivot == null) return null;

            return attack.Graph.GetNodeRoom(attack.Pivot);
        }

        public static bool HasComplementaryAttacks(this AttackContext attack)
        {
            return attack != null && !attack.ComplementaryAttacks.IsNullOrEmpty();
        }

        /// <summary>
        /// True when the attack is itself a Synchronization attack or any of its direct
        /// complementary attacks is one. Complementary attacks of complementary attacks are not
        /// checked.
        /// </summary>
        public static bool IsPartOfSync(this AttackContext attack)
        {
            if (attack == null) return false;

            if (attack.AttackType == EAttackType.Synchronization) return true;

            foreach (AttackContext complementary in attack.ComplementaryAttacks)
            {
                if (complementary.AttackType == EAttackType.Synchronization) return true;
            }

            return false;
        }

        /// <summary>
        /// Gathers only the direct complementary attacks of type Synchronization, in their original
        /// order.
        /// </summary>
        public static PoolableList<AttackContext> PoolSyncs(this AttackContext attack, out List<AttackContext> syncs)
        {
            var poolableList = PoolableList<AttackContext>.Pool(out syncs);

            foreach (AttackContext complementary in attack.ComplementaryAttacks)
            {
                if (complementary.AttackType == EAttackType.Synchronization)
                {
                    syncs.Add(complementary);
                }
            }

            return poolableList;
        }

        /// <summary>
        /// Same filter as PoolSyncs but for the Extra type, and it tolerates a null attack by
        /// returning an empty pooled list.
        /// </summary>
        public static PoolableList<AttackContext> PoolExtraAttacks(this AttackContext attack, out List<AttackContext> extras)
        {
            var poolableList = PoolableList<AttackContext>.Pool(out extras);

            if (attack != null)
            {
                foreach (AttackContext complementary in attack.ComplementaryAttacks)
                {
                    if (complementary.AttackType == EAttackType.Extra)
                    {
                        extras.Add(complementary);
                    }
                }
            }

            return poolableList;
        }

        /// <summary>
        /// Walks the complementary tree depth-first: each Extra child is added, then the Extra
        /// attacks found under that child are merged in without duplicates. A child that is not
        /// Extra is still searched, so Extra attacks nested under a Synchronization attack are
        /// found too.
        /// </summary>
        public static PoolableList<AttackContext> PoolExtraAttacksRecursive(this AttackContext attack, out List<AttackContext> extras)
        {
            var poolableList = PoolableList<AttackContext>.Pool(out extras);

            foreach (AttackContext complementary in attack.ComplementaryAttacks)
            {
                if (complementary.AttackType == EAttackType.Extra)
                {
                    extras.Add(complementary);
                }
                // The nested result list belongs to the recursive call's handle, so it is copied
                // into extras before the using block disposes that handle.
                using(complementary.PoolExtraAttacksRecursive(out List<AttackContext> result))
                {
                    extras.AddRangeNotNullNoDuplicate(result);
                }
            }

            return poolableList;
        }

        /// <summary>
        /// Builds the area an attack covers together with its direct Extra attacks: the attack's
        /// own AOE nodes come first, then the nodes of the extras, with duplicates and nulls
        /// removed.
        /// </summary>
        public static PoolableList<Node> PoolAoeAndExtras(this AttackContext attack, out List<Node> aoe)
        {
            var poolableList = PoolableList<Node>.Pool(out aoe);

            if (attack != null)
            {
                // Both temporary pools are disposed when the block ends; only aoe, owned by the
                // returned handle, survives.
                using (attack.PoolExtraAttacks(out List<AttackContext> extraAttacks))
                using (extraAttacks.PoolAoeNodes(out List<Node> extraAoe))
                {
                    aoe.AddRangeNotNullNoDuplicate(attack.AoeContext.Nodes);
                    aoe.AddRangeNotNullNoDuplicate(extraAoe);
                }
            }

            return poolableList;
        }

        /// <summary>
        /// Collects the distinct non-null Attacker of each attack in the list.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolAttackers(this List<AttackContext> attacks, out List<CharacterInstance> attackers)
        {
            var poolableList = PoolableList<CharacterInstance>.Pool(out attackers);

            foreach (AttackContext attack in attacks)
            {
                attackers.AddNotNullNoDuplicate(attack.Attacker);
            }

            return poolableList;
        }

        /// <summary>
        /// Teams are compared through the IsPlayer flag of the attack's Owner and of the unit. A
        /// dummy unit is never on anyone's team, and a null owner or null unit gives false.
        /// </summary>
        public static bool SameTeam(this AttackContext attack, CharacterInstance unit)
        {
            CharacterInstance attackerOrOwner = attack?.Owner;

            if (attackerOrOwner.IsNull() || unit.IsNull() || unit is DummyCharacterInstance)
                return false;

            // A dummy owner has no team of its own, so the answer comes from the base attack,
            // which may recurse up the BaseAttack chain until a non-dummy owner is found. A
            // dummy-owned attack without a base returns false.
            if(attackerOrOwner is DummyCharacterInstance)
            {
                AttackContext baseAttack = attack.BaseAttack;
                return baseAttack != null && baseAttack.SameTeam(unit);
            }

            return unit.IsPlayer() == attack.Owner.IsPlayer();
        }
        
        /// <summary>
        /// Matches the unit by reference against either the Attacker or the Owner slot.
        /// </summary>
        public static bool IsAttackerOrOwner(this AttackContext attack, CharacterInstance unit)
        {
            if (attack == null || unit.IsNull()) return false;

            return attack.Attacker == unit || attack.Owner == unit;
        }

        /// <summary>
        /// A boss module is treated as the attacker or owner when its own Owner character is, so
        /// this delegates to the character overload after checking the module and its owner exist.
        /// </summary>
        public static bool IsAttackerOrOwner(this AttackContext attack, BossModuleInstance bossModule)
        {
            if (attack == null || bossModule.IsNull() || bossModule.Owner.IsNull()) return false;

            return attack.IsAttackerOrOwner(bossModule.Owner);
        }

        /// <summary>
        /// A boss takes part in attacks through its DummyCharacter, so that dummy is what gets
        /// compared with Attacker and Owner.
        /// </summary>
        public static bool IsAttackerOrOwner(this AttackContext attack, BossInstance boss)
        {
            if (attack == null || boss.IsNull() || boss.DummyCharacter.IsNull()) return false;

            DummyCharacterInstance dummyCharacter = boss.DummyCharacter;
            return attack.Attacker == dummyCharacter || attack.Owner == dummyCharacter;
        }

        /// <summary>
        /// Returns false if the attack, its attacker or the status is missing; otherwise asks the
        /// attacker whether it has the status.
        /// </summary>
        public static bool AttackerHasStatus(this AttackContext attack, Status status)
        {
            if (attack == null || attack.Attacker.IsNull() || status.IsNull()) return false;

            return attack.Attacker.HasStatus(status);
        }
        
        /// <summary>
        /// Folds another attack into this one in three steps: hits and targets, then AOE nodes,
        /// then range. Each step is additive, so merging the same attack twice duplicates its hits.
        /// </summary>
        public static void Merge(this AttackContext attack, AttackContext toMerge)
        {
            attack.MergeHits(toMerge);
            attack.MergeAoe(toMerge);
            attack.MergeRange(toMerge);
        }
        
        /// <summary>
        /// Deep-copies each hit of the complementary attack and appends it to this attack's Hits.
        /// The original HitContext and DamageContext objects are left untouched, so both attacks
        /// can later be changed or released on their own.
        /// </summary>
        public static void MergeHits(this AttackContext attack, AttackContext complementary)
        {
            if (attack == null || complementary == null) return;

            foreach (HitContext otherHit in complementary.Hits)
            {
                // A fresh pooled HitContext is given its own pooled damage dictionary, so the copy
                // does not share a dictionary with the source hit.
                var copyHit = StaticPooler<HitContext>.Get();

                copyHit.AddDamages(PoolableDictionary<Target, DamageContext>.Pool());

                foreach (var damagePair in otherHit.Damages)
                {
                    var copyDamage = StaticPooler<DamageContext>.Get();
                    // Each DamageContext is cloned and then re-bound with SetAttack to the
                    // receiving attack, so later damage evaluations on the copy refer to the
                    // merged attack, not to the source.
                    copyDamage.Copy(damagePair.Value);
                    copyDamage.SetAttack(attack);
                    copyHit.Damages.Add(damagePair.Key, copyDamage);
                }

                copyHit.Origin = otherHit.Origin;
                copyHit.Direction = otherHit.Direction;
                copyHit.ConsumeAmmo = otherHit.ConsumeAmmo;
                
                // Targets go into a new TargetList instead of reusing the source hit's list, which
                // keeps the copy's targets independent.
                var targetList = TargetList.Get();
                targetList.AddRange(otherHit.Targets);
                
                copyHit.AddTargets(targetList);

                attack.Hits.Add(copyHit);
            }

            // Registered targets are merged separately from the hits, so target-based queries such
            // as PoolAllTargets also see the merged attack's targets.
            attack.TargetsContext.Merge(complementary.TargetsContext);
        }

        public static void MergeAoe(this AttackContext attack, AttackContext complementary)
        {
            if (attack == null || complementary == null) return;

            // AOE nodes are unioned: nodes already present and null entries from the other attack
            // are skipped.
            attack.AoeContext.Nodes.AddRangeNotNullNoDuplicate(complementary.AoeContext.Nodes);
        }

        /// <summary>
        /// Range merging is handled by RangeContext.Merge, after the same null guard as the other
        /// merge steps.
        /// </summary>
        public static void MergeRange(this AttackContext attack, AttackContext complementary)
        {
            if (attack == null || complementary == null) return;

            attack.RangeContext.Merge(complementary.RangeContext);
        }
        
        /// <summary>
        /// Creates one pooled attack that stands for the whole list. The first attack supplies
        /// graph, attacker, origin, pivot, the executed flag and IsSpecialAction; then every
        /// attack, the first included, has its hits, AOE and range merged in.
        /// </summary>
        public static AttackContext PoolMerge(this List<AttackContext> attacks)
        {
            AttackContext mergedAttack = StaticPooler<AttackContext>.Get();

            // With a null or empty list, the pooled context is returned as it came from the
            // pooler, without TryReset being called on it.
            if (!attacks.IsNullOrEmpty())
            {
                var firstAttack = attacks[0];

                mergedAttack.TryReset(firstAttack.Graph, firstAttack.Attacker, firstAttack.Origin, firstAttack.Pivot);

                // Only the first attack's executed state is carried over; the other attacks'
                // HasBeenExecuted values are not looked at.
                if (firstAttack.HasBeenExecuted)
                {
                    mergedAttack.SetExecuted();
                }

                mergedAttack.IsSpecialAction = firstAttack.IsSpecialAction;

                foreach (var attack in attacks)
                {
                    mergedAttack.Merge(attack);
                }
            }

            return mergedAttack;
        }
        
        /// <summary>
        /// Returns an empty pooled list when the attack or its TargetsContext is null; otherwise
        /// TargetsContext fills in every registered target.
        /// </summary>
        public static PoolableList<Target> PoolAllTargets(this AttackContext attack, out List<Target> targets)
        {
            var poolableList = PoolableList<Target>.Pool(out targets);

            if (attack != null)
            {
                attack.TargetsContext?.FillAlltargets(targets);
            }

            return poolableList;
        }

        /// <summary>
        /// Keeps the character targets among all registered targets, without duplicates. With
        /// aliveOnly false, dead characters are kept as well; with true, only characters whose
        /// Alive flag is set remain.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolCharacterTargets(this AttackContext attack, bool aliveOnly, out List<CharacterInstance> targets)
        {
            var poolableList = PoolableList<CharacterInstance>.Pool(out targets);

            using (attack.PoolAllTargets(out List<Target> characterTargets))
            {
                foreach (Target target in characterTargets)
                {
                    if (target.TryGetCharacterTarget(out CharacterInstance target_character))
                    {
                        if (target_character.Alive || !aliveOnly)
                        {
                            targets.AddNotNullNoDuplicate(target_character);
                        }
                    }
                }
            }

            return poolableList;
        }

        /// <summary>
        /// Calls each target's update callback; a null or empty list does nothing.
        /// </summary>
        public static void UpdateTargets(this IList<Target> targets)
        {
            if (targets.IsNullOrEmpty()) return;

            foreach(var target in targets)
            {
                target.CallUpdateCallback();
            }
        }

        /// <summary>
        /// The pooled target list from TargetsContext is declared with using var, so it is disposed
        /// when the method returns, after every callback has run.
        /// </summary>
        public static void UpdateTargets(this AttackContext attack)
        {
            if (attack == null) return;

            using var targets = attack.TargetsContext.GetPoolableTargetList();
            targets.UpdateTargets();
        }

        /// <summary>
        /// Pooled wrapper around FillTargetsHit that starts from an empty list.
        /// </summary>
        public static PoolableList<Target> PoolTargetsHit(this AttackContext attack, out List<Target> targets)
        {
            var poolableList = PoolableList<Target>.Pool(out targets);

            attack.FillTargetsHit(targets);

            return poolableList;
        }

        /// <summary>
        /// Appends each registered target that IsHit reports as hit. The ContainsEntity check skips
        /// a target whose entity is already in the list even when it is a different Target object,
        /// so appending across several attacks keeps one entry per entity.
        /// </summary>
        public static void FillTargetsHit(this AttackContext attack, List<Target> targets)
        {
            using (attack.PoolAllTargets(out List<Target> allTargets))
            {
                foreach (Target target in allTargets)
                {
                    if (attack.IsHit(target) && !targets.ContainsEntity(target))
                    {
                        targets.AddNotNullNoDuplicate(target);
                    }
                }
            }
        }

        /// <summary>
        /// Same shape as FillTargetsHit but filters with Killed, which uses the live state for
        /// executed attacks and predicted damage otherwise.
        /// </summary>
        public static void FillTargetsKilled(this AttackContext attack, List<Target> targets)
        {
            using (attack.PoolAllTargets(out List<Target> allTargets))
            {
                foreach (Target target in allTargets)
                {
                    if (attack.Killed(target) && !targets.ContainsEntity(target))
                    {
                        targets.AddNotNullNoDuplicate(target);
                    }
                }
            }
        }

        /// <summary>
        /// Pooled wrapper around FillTargetsKilled that starts from an empty list.
        /// </summary>
        public static PoolableList<Target> PoolTargetsKilled(this AttackContext attack, out List<Target> targets)
        {
            var poolableList = PoolableList<Target>.Pool(out targets);

            attack.FillTargetsKilled(targets);

            return poolableList;
        }

        /// <summary>
        /// Counts enemies or bosses among this attack's hit targets, not counting complementary
        /// attacks.
        /// </summary>
        public static int CountEnemiesOrBossHit(this AttackContext attack)
        {
            using var pool = PoolableList<Target>.Pool(out List<Target> targets);

            attack.FillTargetsHit(targets);

            return targets.GetEnemiesOrBossCount();
        }
        
        /// <summary>
        /// Counts enemies or bosses this attack alone kills, following the rules in Killed.
        /// </summary>
        public static int CountEnemiesOrBossKilled(this AttackContext attack)
        {
            using var pool = PoolableList<Target>.Pool(out List<Target> targets);

            attack.FillTargetsKilled(targets);

            return targets.GetEnemiesOrBossCount();
        }

        /// <summary>
        /// Counts units among the hit targets, using the pooled list returned by PoolTargetsHit.
        /// </summary>
        public static int CountUnitsHit(this AttackContext attack)
        {
            using (attack.PoolTargetsHit(out List<Target> targets))
            {
                return targets.GetUnitsCount();
            }
        }

        /// <summary>
        /// Counts units among the killed targets of this attack only.
        /// </summary>
        public static int CountUnitsKilled(this AttackContext attack)
        {
            using (attack.PoolTargetsKilled(out List<Target> targets))
            {
                return targets.GetUnitsCount();
            }
        }

        /// <summary>
        /// Counts player targets among those this attack hits.
        /// </summary>
        public static int CountPlayersHit(this AttackContext attack)
        {
            using var pool = PoolableList<Target>.Pool(out List<Target> targets);

            attack.FillTargetsHit(targets);

            return targets.GetPlayersCount();
        }

        /// <summary>
        /// Number of distinct hit entities, since FillTargetsHit keeps one entry per entity.
        /// </summary>
        public static int CountTargetsHit(this AttackContext attack)
        {
            using var pool = PoolableList<Target>.Pool(out List<Target> targets);

            attack.FillTargetsHit(targets);

            return targets.Count;
        }

        /// <summary>
        /// Counts destructibles among the targets this attack hits.
        /// </summary>
        public static int CountDestructiblesHit(this AttackContext attack)
        {
            using var pool = PoolableList<Target>.Pool(out List<Target> targets);

            attack.FillTargetsHit(targets);

            return targets.GetDestructiblesCount();
        }

        /// <summary>
        /// Looks for the entity among all registered targets, which is wider than the set of hit
        /// targets.
        /// </summary>
        public static bool IsTarget(this AttackContext attack, SEntity entity)
        {
            if (attack == null) return false;

            using (attack.PoolAllTargets(out List<Target> targets))
            {
                return targets.IsTarget(entity);
            }
        }
        
        /// <summary>
        /// Reduces the Target to its main entity and checks that.
        /// </summary>
        public static bool IsTarget(this AttackContext attack, Target target)
        {
            return attack.IsTarget(target.GetMainEntity());
        }

        /// <summary>
        /// Removes the boss from the target registry and from every hit, so target-based and
        /// hit-based queries both stop reporting it.
        /// </summary>
        public static void RemoveTarget(this AttackContext attack, BossInstance boss)
        {
            attack.TargetsContext.Remove(boss);

            foreach (HitContext hit in attack.Hits)
            {
                hit.Remove(boss);
            }
        }

        /// <summary>
        /// Same two-step removal for a Target; removing it from only one place would leave
        /// hit-based queries such as IsHit still seeing it.
        /// </summary>
        public static void RemoveTarget(this AttackContext attack, Target target)
        {
            attack.TargetsContext.Remove(target);

            foreach (HitContext hit in attack.Hits)
            {
                hit.Remove(target);
            }
        }

        /// <summary>
        /// Delegates to TargetsDataContext.
        /// </summary>
        public static int StatusesCountBeforeAttack(this AttackContext attack, Target target)
        {
            return attack.TargetsDataContext.StatusesCountBeforeAttack(target);
        }

        public static PoolableList<Status> PoolStatusesBeforeAttack(this AttackContext attack, CharacterInstance unit, out List<Status> statuses)
        {
            return attack.TargetsDataContext.PoolStatusesBeforeAttack(unit, out statuses);
        }

        /// <summary>
        /// True when TargetsDataContext recorded at least one status for the target.
        /// </summary>
        public static bool HadAnyStatusesBeforeAttack(this AttackContext attack, Target target)
        {
            return attack.StatusesCountBeforeAttack(target) > 0;
        }

        public static bool HadStatusBeforeAttack(this AttackContext attack, Target target, Status status)
        {
            return attack.TargetsDataContext.HadStatus(target, status);
        }

        public static bool TryGetHpBeforeInitialAttack(this AttackContext attack, Target target, out int hp)
        {
            return attack.TargetsDataContext.TryGetHpBeforeInitialAttack(target, out hp);
        }

        /// <summary>
        /// True when the attacks queued before this one that have not executed yet deal at least
        /// the unit's current HP. Executed attacks are skipped; only pending damage is added up.
        /// Example: HP 5 with pending attacks dealing 3 and 2 gives 5 &lt;= 5, so the unit counts
        /// as killed.
        /// </summary>
        public static bool KilledByPreviousAttacks(this AttackContext attack, CharacterInstance unit)
        {
            if (attack.PreviousAttacks.IsNullOrEmpty()) return false;

            int previousDamages = 0;
            foreach(AttackContext prevAttack in attack.PreviousAttacks)
            {
                if(!prevAttack.HasBeenExecuted)
                {
                    previousDamages += prevAttack.GetFutureDamageReceivedBy(unit);
                }
            }

            return unit.HP <= previousDamages;
        }

        /// <summary>
        /// Vehicles compare CurrentArmor with the raw DamageDone of every pending damage entry
        /// matching the vehicle; unlike the character overload, DamageReduction is not subtracted
        /// here.
        /// </summary>
        public static bool KilledByPreviousAttacks(this AttackContext attack, VehicleInstance unit)
        {
            if (attack.PreviousAttacks.IsNullOrEmpty()) return false;

            int previousDamages = 0;
            foreach (AttackContext prevAttack in attack.PreviousAttacks)
            {
                if (!prevAttack.HasBeenExecuted)
                {
                    // Each hit's damage dictionary is keyed by Target, so the key is matched
                    // against the vehicle, not the DamageContext's CurrentTarget.
                    foreach (var item in prevAttack.Hits)
                    {
                        foreach (var damagePair in item.Damages)
                        {
                            if(damagePair.Key.Matches(unit))
                            {
                                previousDamages += damagePair.Value.DamageDone;
                            }
                        }
                    }
                }
            }

            return unit.CurrentArmor <= previousDamages;
        }

        /// <summary>
        /// Props without a Destructible module can never be destroyed and give false; otherwise the
        /// Destructible overload decides.
        /// </summary>
        public static bool DestroyedByPreviousAttacks(this AttackContext attack, Obstacle prop)
        {
            if (!prop.TryGetModule(out Destructible destructible)) return false;

            return attack.KilledByPreviousAttacks(destructible);
        }

        /// <summary>
        /// Pending damage on the prop is converted through ComputeDestructibleDamage from
        /// DamageDone and DamageReduction, and the sum is compared with the prop's CurrentHP.
        /// </summary>
        public static bool KilledByPreviousAttacks(this AttackContext attack, Destructible prop)
        {
            if (attack.PreviousAttacks.IsNullOrEmpty()) return false;

            int previousDamages = 0;
            foreach (AttackContext prevAttack in attack.PreviousAttacks)
            {
                if (!prevAttack.HasBeenExecuted)
                {
                    foreach (var hit in prevAttack.Hits)
                    {
                        foreach (var damagePair in hit.Damages)
                        {
                            Target target = damagePair.Key;
                            
                            if (target.Matches(prop))
                            {
                                previousDamages += target.ComputeDestructibleDamage(damagePair.Value.DamageDone, damagePair.Value.DamageReduction);
                            }
                        }
                    }
                }
            }

            return prop.CurrentHP <= previousDamages;
        }

        /// <summary>
        /// Boss modules add raw DamageDone from pending attacks and compare it with HealthPoints.
        /// </summary>
        public static bool KilledByPreviousAttacks(this AttackContext attack, BossModuleInstance boss)
        {
            if (attack.PreviousAttacks.IsNullOrEmpty()) return false;

            int previousDamages = 0;
            foreach (AttackContext prevAttack in attack.PreviousAttacks)
            {
                if (!prevAttack.HasBeenExecuted)
                {
                    foreach (var hit in prevAttack.Hits)
                    {
                        foreach (var damagePair in hit.Damages)
                        {
                            Target target = damagePair.Key;

                            if (target.Matches(boss))
                            {
                                previousDamages += damagePair.Value.DamageDone;
                            }
                        }
                    }
                }
            }

            return boss.HealthPoints <= previousDamages;
        }

        /// <summary>
        /// Miners use the same raw-damage sum, compared with the miner's HP.
        /// </summary>
        public static bool KilledByPreviousAttacks(this AttackContext attack, MinerInstance miner)
        {
            if (attack.PreviousAttacks.IsNullOrEmpty()) return false;

            int previousDamages = 0;
            foreach (AttackContext prevAttack in attack.PreviousAttacks)
            {
                if (!prevAttack.HasBeenExecuted)
                {
                    foreach (var hit in prevAttack.Hits)
                    {
                        foreach (var damagePair in hit.Damages)
                        {
                            Target target = damagePair.Key;

                            if (target.Matches(miner))
                            {
                                previousDamages += damagePair.Value.DamageDone;
                            }
                        }
                    }
                }
            }

            return miner.HP <= previousDamages;
        }

        /// <summary>
        /// Searches the attacker of this attack and then, recursively, of every attack in the
        /// PreviousAttacks chain, stopping at the first match.
        /// </summary>
        public static bool IsAttackerOrPreviousAttacker(this AttackContext attack, CharacterInstance unit)
        {
            if (attack == null) return false;
            if (attack.Attacker == unit) return true;

            foreach (AttackContext prevAttack in attack.PreviousAttacks)
            {
                if (prevAttack.IsAttackerOrPreviousAttacker(unit)) return true;
            }
            return false;
        }

        /// <summary>
        /// Reduces the Target to its main entity before summing.
        /// </summary>
        public static int GetPreviousDamageDoneOn(this AttackContext attack, Target target)
        {
            return attack.GetPreviousDamageDoneOn(target.GetMainEntity());
        }

        /// <summary>
        /// Adds the applied damage of every previous attack on the entity, executed or not; compare
        /// GetFutureDamageByPreviousAttacksOn, which counts pending damage only.
        /// </summary>
        public static int GetPreviousDamageDoneOn(this AttackContext attack, SEntity entity)
        {
            if (attack == null || entity.isEmpty) return 0;

            int damage = 0;
            foreach (AttackContext prevAttack in attack.PreviousAttacks)
            {
                damage += prevAttack.GetDamageDoneOn(entity);
            }
            return damage;
        }

        /// <summary>
        /// Adds only damage that previous attacks have not applied yet, because
        /// GetFutureDamageReceivedBy skips entries already marked as done.
        /// </summary>
        public static int GetFutureDamageByPreviousAttacksOn(this AttackContext attack, SEntity entity)
        {
            if (attack == null || entity.isEmpty) return 0;

            int damage = 0;
            foreach (AttackContext prevAttack in attack.PreviousAttacks)
            {
                damage += prevAttack.GetFutureDamageReceivedBy(entity);
            }
            return damage;
        }

        /// <summary>
        /// Reduces the Target to its main entity before summing.
        /// </summary>
        public static int GetDamageDoneOn(this AttackContext attack, Target target)
        {
            return attack.GetDamageDoneOn(target.GetMainEntity());
        }

        /// <summary>
        /// Adds applied damage over every damage entry whose current target contains the entity,
        /// across all hits. Each term is not clamped, so an entry whose reduction exceeds its
        /// damage can lower the total.
        /// </summary>
        public static int GetDamageDoneOn(this AttackContext attack, SEntity entity)
        {
            if (attack == null || entity.isEmpty) return 0;

            int overallDamage = 0;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damage in hit.Damages.Values)
                {
                    if (damage.CurrentTarget.ContainsEntity(entity))
                    {
                        int damageDone = attack.GetActualAppliedDamage(entity, damage);

                        overallDamage += damageDone;
                    }
                }
            }

            return overallDamage;
        }

        /// <summary>
        /// True only when the summed applied damage is positive.
        /// </summary>
        public static bool ReceivesDamage(this AttackContext attack, SEntity entity)
        {
            return attack.GetDamageDoneOn(entity) > 0;
        }
        
        /// <summary>
        /// Adds the damage dealt to each registered target's main entity.
        /// </summary>
        public static int GetTotalDamageDone(this AttackContext attack)
        {
            using (attack.PoolAllTargets(out List<Target> targets))
            {
                int damage = 0;

                foreach (Target target in targets)
                {
                    damage += attack.GetDamageDoneOn(target.GetMainEntity());
                }

                return damage;
            }
        }
        
        /// <summary>
        /// Covers the attack and its direct complementary attacks as listed by EnumerateAttacks;
        /// deeper complementary levels are not included.
        /// </summary>
        public static int GetTotalDamageDoneRecursive(this AttackContext attack)
        {
            using (attack.EnumerateAttacks(out List<AttackContext> attacks))
            {
                int damage = 0;

                foreach (AttackContext completeAttack in attacks)
                {
                    damage += completeAttack.GetTotalDamageDone();
                }

                return damage;
            }
        }
        
        /// <summary>
        /// Adds the damage still to be applied to the entity. Each entry is clamped at zero before
        /// adding, so an entry with DamageDone 4 and reduction 6 counts as 0, not -2.
        /// </summary>
        public static int GetFutureDamageReceivedBy(this AttackContext attack, SEntity entity)
        {
            if (attack == null || entity.isEmpty) return 0;

            int overallDamage = 0;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damage in hit.Damages.Values)
                {
                    if (damage.CurrentTarget.ContainsEntity(entity))
                    {
                        overallDamage += Mathf.Max(0, attack.GetFutureDamageReceivedBy(entity, damage));
                    }
                }
            }

            return overallDamage;
        }

        /// <summary>
        /// Same sum as the entity overload, but an entry is chosen by Target.Matches instead of
        /// ContainsEntity.
        /// </summary>
        public static int GetFutureDamageReceivedBy(this AttackContext attack, Target target)
        {
            if (attack == null || target == null) return 0;

            int overallDamage = 0;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damage in hit.Damages.Values)
                {
                    if (target.Matches(damage.CurrentTarget))
                    {
                        overallDamage += Mathf.Max(0, attack.GetFutureDamageReceivedBy(target, damage));
                    }
                }
            }

            return overallDamage;
        }

        /// <summary>
        /// Entries already marked IsDamageDone give 0, which is what separates future damage from
        /// damage already applied.
        /// </summary>
        public static int GetFutureDamageReceivedBy(this AttackContext attack, SEntity entity, DamageContext damage)
        {
            if (attack == null || entity.isEmpty || damage == null || damage.IsDamageDone) return 0;

            return attack.GetActualAppliedDamage(entity, damage);
        }

        /// <summary>
        /// Picks the conversion from the entity type: characters and destructibles go through their
        /// own compute methods on the current target, and any other type gets DamageDone minus
        /// DamageReduction. Example: 10 damage with 3 reduction on a vehicle gives 7.
        /// </summary>
        public static int GetActualAppliedDamage(this AttackContext attack, SEntity entity, DamageContext damage)
        {
            switch (entity.entityType)
            {
                case ETargetType.Character:
                    {
                        return damage.CurrentTarget.ComputeCharacterDamage(damage.DamageDone, damage.DamageReduction);
                    }
                case ETargetType.Destructible:
                    {
                        return damage.CurrentTarget.ComputeDestructibleDamage(damage.DamageDone, damage.DamageReduction);
                    }
                default:
                    return damage.DamageDone - damage.DamageReduction;
            }
        }
        
        /// <summary>
        /// Target-based twin of the entity overload: entries already applied give 0.
        /// </summary>
        public static int GetFutureDamageReceivedBy(this AttackContext attack, Target target, DamageContext damage)
        {
            if (attack == null || target == null || damage == null || damage.IsDamageDone) return 0;

            return attack.GetActualAppliedDamage(target, damage);
        }

        /// <summary>
        /// Same conversion as the entity overload, chosen by the Target's TargetType.
        /// </summary>
        public static int GetActualAppliedDamage(this AttackContext attack, Target target, DamageContext damage)
        {
            switch (target.TargetType)
            {
                case ETargetType.Character:
                    {
                        return damage.CurrentTarget.ComputeCharacterDamage(damage.DamageDone, damage.DamageReduction);
                    }
                case ETargetType.Destructible:
                    {
                        return damage.CurrentTarget.ComputeDestructibleDamage(damage.DamageDone, damage.DamageReduction);
                    }
                default:
                    return damage.DamageDone - damage.DamageReduction;
            }
        }

        /// <summary>
        /// True only when the clamped future damage on the entity is positive.
        /// </summary>
        public static bool WillReceiveDamage(this AttackContext attack, SEntity entity)
        {
            return attack.GetFutureDamageReceivedBy(entity) > 0;
        }

        /// <summary>
        /// Predicts death by feeding this attack's pending damage to IsAliveAfterDamage; damage
        /// already applied is assumed to be reflected in the entity's current state.
        /// </summary>
        public static bool WillBeKilled(this AttackContext attack, SEntity entity)
        {
            int futureDamage = attack.GetFutureDamageReceivedBy(entity);

            return !entity.IsAliveAfterDamage(futureDamage);
        }

        /// <summary>
        /// Dispatches by entity type to the matching instance's survival check. Unknown types
        /// return false, so WillBeKilled treats them as killed.
        /// </summary>
        public static bool IsAliveAfterDamage(this SEntity entity, int damage)
        {
            switch (entity.entityType)
            {
                case ETargetType.Character:
                    {
                        return entity.GetEntity<CharacterInstance>().IsAliveAfterDamage(damage);
                    }
                case ETargetType.Destructible:
                    {
                        return entity.destructible.IsAliveAfterDamage(damage);
                    }
                case ETargetType.Vehicle:
                    {
                        return entity.GetEntity<VehicleInstance>().IsAliveAfterDamage(damage);
                    }
                case ETargetType.BossModule:
                    {
                        // The BossModule case reads the entity as a BossInstance and checks
                        // strictly positive HealthPoints: HealthPoints 5 with 5 damage gives
                        // false.
                        return entity.GetEntity<BossInstance>().HealthPoints - damage > 0;
                    }
                case ETargetType.Miner:
                    {
                        return entity.GetEntity<MinerInstance>().IsAliveAfterDamage(damage);
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Once an attack has executed, the target's live state is the answer; before execution,
        /// the target's pending damage from this attack is tested against its survival threshold.
        /// </summary>
        public static bool Killed(this AttackContext attack, Target target)
        {
            if (attack.HasBeenExecuted) return !target.IsAlive();

            int futureDamages = attack.GetFutureDamageReceivedBy(target.GetMainEntity());
            return !target.IsAliveAfterDamage(futureDamages);
        }
        
        /// <summary>
        /// Sums pending damage on the entity over the attack and its direct complementary attacks.
        /// </summary>
        public static int GetFutureDamageReceivedByRecursive(this AttackContext attack, SEntity entity)
        {
            if (attack == null || entity.isEmpty) return 0;

            using (attack.EnumerateAttacks(out List<AttackContext> attacks))
            {
                int damage = 0;

                foreach (AttackContext completeAttack in attacks)
                {
                    damage += completeAttack.GetFutureDamageReceivedBy(entity);
                }

                return damage;
            }
        }
        
        /// <summary>
        /// Sums damage on the entity over the attack and its direct complementary attacks.
        /// </summary>
        public static int GetDamageDoneOnRecursive(this AttackContext attack, SEntity entity)
        {
            if (attack == null || entity.isEmpty) return 0;

            using (attack.EnumerateAttacks(out List<AttackContext> attacks))
            {
                int damage = 0;

                foreach (AttackContext completeAttack in attacks)
                {
                    damage += completeAttack.GetDamageDoneOn(entity);
                }
                
                return damage;
            }
        }

        /// <returns>If <paramref name="entity"/> is hit</returns>
        public static bool IsHit(this AttackContext attack, SEntity entity, out int futureReceivedDamage)
        {
            // The out value is set before the null guard, so callers always get 0 back when the
            // attack is null.
            futureReceivedDamage = 0;

            if (attack == null) return false;

            // An entity counts as hit when any damage entry targets it, even if the clamped future
            // damage is 0, for example because the damage was already applied.
            bool isHit = false;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damage in hit.Damages.Values)
                {
                    if (damage.CurrentTarget.ContainsEntity(entity))
                    {
                        isHit = true;

                        futureReceivedDamage += Mathf.Max(0, attack.GetFutureDamageReceivedBy(entity, damage));
                    }
                }
            }

            return isHit;
        }

        /// <returns>If <paramref name="target"/> is hit</returns>
        public static bool IsHit(this AttackContext attack, Target target, out int futureReceivedDamage)
        {
            // The out value is set before the null guard, so callers always get 0 back when the
            // attack is null.
            futureReceivedDamage = 0;

            if (attack == null) return false;

            bool isHit = false;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damage in hit.Damages.Values)
                {
                    // Here CurrentTarget.Matches(target) decides which entries belong to the
                    // target.
                    if (damage.CurrentTarget.Matches(target))
                    {
                        isHit = true;

                        futureReceivedDamage += Mathf.Max(0, attack.GetFutureDamageReceivedBy(target, damage));
                    }
                }
            }

            return isHit;
        }
        
        /// <returns>If <paramref name="entity"/> is hit</returns>
        public static bool IsHit(this AttackContext attack, SEntity entity)
        {
            return IsHit(attack, entity, out _);
        }
        
        /// <returns>If <paramref name="target"/> is hit</returns>
        public static bool IsHit(this AttackContext attack, Target target)
        {
            return IsHit(attack, target, out _);
        }

        /// <summary>
        /// Unlike the damage sums, entries are matched with IsMainEntity, so only entries whose
        /// main entity is this entity count, not entries that merely contain it. The type parameter
        /// picks which reductions are included, defaulting to all.
        /// </summary>
        public static int GetDamageReductionFor(this AttackContext attack, SEntity entity, EDamageReductionType type = EDamageReductionType.All)
        {
            if (attack == null || entity.isEmpty) return 0;

            int damage = 0;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damageContext in hit.Damages.Values)
                {
                    if (damageContext.CurrentTarget.IsMainEntity(entity))
                    {
                        damage += damageContext.GetDamageReduction(type);
                    }
                }
            }

            return damage;
        }

        /// <summary>
        /// Target overload: entries are matched with Matches, and the selected reduction types are
        /// added up across all hits.
        /// </summary>
        public static int GetDamageReductionFor(this AttackContext attack, Target target, EDamageReductionType type = EDamageReductionType.All)
        {
            if (attack == null || target == null) return 0;

            int damage = 0;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damageContext in hit.Damages.Values)
                {
                    if (damageContext.CurrentTarget.Matches(target))
                    {
                        damage += damageContext.GetDamageReduction(type);
                    }
                }
            }

            return damage;
        }

        /// <summary>
        /// Adds cancelled damage of the chosen type over entries whose main entity is the entity.
        /// </summary>
        public static int GetDamageCancelledFor(this AttackContext attack, SEntity entity, EDamageReductionType type = EDamageReductionType.All)
        {
            if (attack == null || entity.isEmpty) return 0;

            int damage = 0;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damageContext in hit.Damages.Values)
                {
                    if (damageContext.CurrentTarget.IsMainEntity(entity))
                    {
                        damage += damageContext.GetCancelledDamage(type);
                    }
                }
            }

            return damage;
        }

        /// <summary>
        /// Adds cancelled damage of the chosen type over entries matching the target.
        /// </summary>
        public static int GetDamageCancelledFor(this AttackContext attack, Target target, EDamageReductionType type = EDamageReductionType.All)
        {
            if (attack == null || target == null) return 0;

            int damage = 0;
            foreach (HitContext hit in attack.Hits)
            {
                foreach (DamageContext damageContext in hit.Damages.Values)
                {
                    if (damageContext.CurrentTarget.Matches(target))
                    {
                        damage += damageContext.GetCancelledDamage(type);
                    }
                }
            }

            return damage;
        }

        /// <summary>
        /// Only the target list of the first HitContext is searched; an entity hit by later hits
        /// only gives false.
        /// </summary>
        public static bool IsFirstHit(this AttackContext attack, SEntity entity)
        {
            if (attack == null) return false;

            return attack.Hits.Count > 0 && attack.Hits[0].Targets.TryGetTarget(entity, out _);
        }

        /// <summary>
        /// A missing weapon system never matches, even when the argument is null as well.
        /// </summary>
        public static bool IsWeaponSystem(this AttackContext attack, WeaponSystem system)
        {
            WeaponSystem weaponSystem = attack.WeaponSystem();

            if (weaponSystem.IsNull()) return false;

            return weaponSystem == system;
        }
        
        /// <summary>
        /// A missing weapon system gives false before the list is searched.
        /// </summary>
        public static bool IsWeaponSystem(this AttackContext attack, List<WeaponSystem> systems)
        {
            WeaponSystem weaponSystem = attack.WeaponSystem();

            if (weaponSystem.IsNull()) return false;

            return systems.Contains(weaponSystem);
        }

        /// <summary>
        /// Returns null when the attack, its weapon or the weapon's sheet is missing.
        /// </summary>
        public static WeaponSystem WeaponSystem(this AttackContext attack)
        {
            if (attack == null || attack.Weapon.IsNull() || attack.Weapon.Sheet.IsNull()) return null;

            return attack.Weapon.Sheet.System;
        }

        public static int AoeSize(this AttackContext attack)
        {
            return attack.AoeContext.Nodes.Count;
        }

        /// <summary>
        /// The patron's node count is the largest possible AOE; with no patron this is 0.
        /// </summary>
        public static int MaxAoeSize(this AttackContext attack)
        {
            if (attack != null && attack.AoePatron.IsNotNull())
            {
                return attack.AoePatron.GetNodesCount();
            }

            return 0;
        }

        /// <summary>
        /// With no patron and an empty AOE both sides are 0, so this returns true.
        /// </summary>
        public static bool AoeIsMaxSize(this AttackContext attack)
        {
            int current = attack.AoeSize();
            int max = attack.MaxAoeSize();

            return current == max;
        }

        /// <summary>
        /// Lays out the AOE patron at the pivot in the attack's direction and checks that none of
        /// its nodes were lost. Example: a 9-node patron near a map edge that yields only 6 nodes
        /// returns false.
        /// </summary>
        public static bool AoeBoundsFitInGraph(this AttackContext attack)
        {
            if (attack == null) return false;

            using (var pool = PoolableList<Node>.Pool(out var nodes))
            {
                var aoePatron = attack.AoePatron;
                attack.Graph.FillAoeNodes(aoePatron, attack.Pivot, attack.Direction, nodes);

                int aoeMax = attack.MaxAoeSize();
                return nodes.Count == aoeMax;
            }
        }

        public static bool AoesOverlap(this AttackContext attack, AttackContext other)
        {
            if (attack == null || other == null) return false;

            return attack.AoeContext.Nodes.ContainsAny(other.AoeContext.Nodes);
        }

        /// <summary>
        /// The node lookup is given ExtendGraph, and the result reflects only whether a node came
        /// back, not the lookup's own return value.
        /// </summary>
        public static bool TryGetOrCreate(this AttackContext attack, Vector3Int coordinate, out Node node)
        {
            attack.Graph.TryGetOrCreateNodeAtCoordinates(attack.ExtendGraph, coordinate, out node);
            return node != null;
        }

        /// <summary>
        /// Strips every node held by ExtendGraph from both the range and the AOE, so nodes obtained
        /// through TryGetOrCreate no longer appear in either.
        /// </summary>
        public static void ClearExtends(this AttackContext attack)
        {
            using (PoolableList<Node>.Pool(out var nodes))
            {
                attack.ExtendGraph.FillNodes(nodes);
                attack.RangeContext.RemoveRange(nodes);
                attack.AoeContext.Nodes.RemoveRange(nodes);
            }
        }

        /// <summary>
        /// Prefers Owner and falls back to Attacker when Owner is null, then passes the result
        /// through Safe.
        /// </summary>
        public static CharacterInstance GetOwner(this AttackContext attack)
        {
            if (attack == null) return null;

            return (attack.Owner.IsNull() ? attack.Attacker : attack.Owner).Safe();
        }
        
        /// <summary>
        /// Pooled wrapper around FillAttackersRecursive.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolAttackersRecursive(this AttackContext attack, out List<CharacterInstance> attackers)
        {
            var poolableList = PoolableList<CharacterInstance>.Pool(out attackers);

            attack.FillAttackersRecursive(attackers);

            return poolableList;
        }
        
        /// <summary>
        /// Adds GetOwner of this attack, then recurses through the whole complementary tree, so an
        /// owner appears once however many attacks it is tied to.
        /// </summary>
        public static void FillAttackersRecursive(this AttackContext attack, List<CharacterInstance> attackers)
        {
            if (attack == null) return;

            attackers.AddNotNullNoDuplicate(attack.GetOwner());

            foreach (var complementary in attack.ComplementaryAttacks)
            {
                complementary.FillAttackersRecursive(attackers);
            }
        }

        /// <summary>
        /// Pooled wrapper around FillOwnersRecursive.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolOwnersRecursive(this AttackContext attack, out List<CharacterInstance> owners)
        {
            var poolableList = PoolableList<CharacterInstance>.Pool(out owners);

            attack.FillOwnersRecursive(owners);

            return poolableList;
        }

        /// <summary>
        /// Collects GetOwner of this attack and of every complementary attack at any depth, without
        /// duplicates.
        /// </summary>
        public static void FillOwnersRecursive(this AttackContext attack, List<CharacterInstance> owners)
        {
            if (attack == null) return;

            owners.AddNotNullNoDuplicate(attack.GetOwner());

            foreach (var complementary in attack.ComplementaryAttacks)
            {
                complementary.FillOwnersRecursive(owners);
            }
        }

        public static PoolableList<Target> PoolTargetsKilledRecursive(this AttackContext attack, out List<Target> targets)
        {
            var poolableList = PoolableList<Target>.Pool(out targets);

            attack.FillTargetsKilledRecursive(targets);

            return poolableList;
        }

        /// <summary>
        /// Pre-order traversal: this attack's kills first, then each complementary subtree. Because
        /// FillTargetsKilled skips entities already listed, each entity appears once.
        /// </summary>
        public static void FillTargetsKilledRecursive(this AttackContext attack, List<Target> targets)
        {
            attack.FillTargetsKilled(targets);

            foreach (AttackContext complementary in attack.ComplementaryAttacks)
            {
                complementary.FillTargetsKilledRecursive(targets);
            }
        }

        /// <summary>
        /// Number of distinct entities killed anywhere in the complementary tree.
        /// </summary>
        public static int CountTargetsKilledRecursive(this AttackContext attack)
        {
            using (attack.PoolTargetsKilledRecursive(out List<Target> killed))
            {
                return killed.Count;
            }
        }

        public static PoolableList<Target> PoolTargetsHitRecursive(this AttackContext attack, out List<Target> targets)
        {
            var poolableList = PoolableList<Target>.Pool(out targets);

            attack.FillTargetsHitRecursive(targets);

            return poolableList;
        }

        /// <summary>
        /// Number of distinct entities hit anywhere in the complementary tree.
        /// </summary>
        public static int CountTargetsHitRecursive(this AttackContext attack)
        {
            using (attack.PoolTargetsHitRecursive(out List<Target> hit))
            {
                return hit.Count;
            }
        }

        /// <summary>
        /// Same pre-order traversal as FillTargetsKilledRecursive, filtered by IsHit.
        /// </summary>
        public static void FillTargetsHitRecursive(this AttackContext attack, List<Target> targets)
        {
            attack.FillTargetsHit(targets);

            foreach (AttackContext complementary in attack.ComplementaryAttacks)
            {
                complementary.FillTargetsHitRecursive(targets);
            }
        }

        public static int CountEnemiesOrBossHitRecursive(this AttackContext attack)
        {
            using (attack.PoolEnemiesOrBossHitRecursive(out List<Target> targets))
            {
                return targets.Count;
            }
        }

        /// <summary>
        /// Starts from every target hit in the tree and removes the non-enemies in place.
        /// </summary>
        public static PoolableList<Target> PoolEnemiesOrBossHitRecursive(this AttackContext attack, out List<Target> targets)
        {
            var poolableList = attack.PoolTargetsHitRecursive(out targets);

            // The loop runs backwards so RemoveAt only shifts entries that have already been
            // checked.
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                if (!targets[i].IsEnemyOrBoss())
                {
                    targets.RemoveAt(i);
                }
            }

            return poolableList;
        }

        public static int CountEnemiesOrBossKilledRecursive(this AttackContext attack)
        {
            using (attack.PoolEnemiesOrBossKilledRecursive(out List<Target> targets))
            {
                return targets.Count;
            }
        }

        /// <summary>
        /// Same in-place backward filter applied to the recursive killed list.
        /// </summary>
        public static PoolableList<Target> PoolEnemiesOrBossKilledRecursive(this AttackContext attack, out List<Target> targets)
        {
            var poolableList = attack.PoolTargetsKilledRecursive(out targets);

            for (int i = targets.Count - 1; i >= 0; i--)
            {
                if (!targets[i].IsEnemyOrBoss())
                {
                    targets.RemoveAt(i);
                }
            }

            return poolableList;
        }

        /// <summary>
        /// The Target list is disposed when the using block ends, while the units handle created
        /// inside it is returned to the caller.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolUnitsKilledRecursive(this AttackContext attack, out List<CharacterInstance> units)
        {
            using (attack.PoolTargetsKilledRecursive(out List<Target> targets))
            {
                var poolableList = PoolableList<CharacterInstance>.Pool(out units);

                foreach (Target target in targets)
                {
                    if (target.TryGetCharacterTarget(out CharacterInstance unit))
                    {
                        units.AddNotNullNoDuplicate(unit);
                    }
                }

                return poolableList;
            }
        }

        /// <summary>
        /// Uses the predictive Target-keyed kill map, so units count as killed when cumulative
        /// pending damage across the attack sequence is lethal, even if no single attack would kill
        /// them.
        /// </summary>
        public static PoolableList<CharacterInstance> Predictive_PoolUnitsKilledRecursive(this AttackContext attack, out List<CharacterInstance> units)
        {
            using (attack.Predictive_PoolTargetsKilledPerAttackRecursive(out Dictionary<Target, AttackContext> killed))
            {
                var poolableList = PoolableList<CharacterInstance>.Pool(out units);

                foreach (Target target in killed.Keys)
                {
                    if (target.TryGetCharacterTarget(out CharacterInstance unit))
                    {
                        units.AddNotNullNoDuplicate(unit);
                    }
                }

                return poolableList;
            }
        }

        /// <summary>
        /// Keeps player characters hit anywhere in the tree, leaving out those the given party
        /// reports as assists.
        /// </summary>
        public static PoolableList<CharacterInstance> PoolPlayersHitRecursive(this AttackContext attack, CharacterParty playerParty, out List<CharacterInstance> units)
        {
            using (attack.PoolTargetsHitRecursive(out List<Target> targets))
            {
                var poolableList = PoolableList<CharacterInstance>.Pool(out units);

                foreach (Target target in targets)
                {
                    if (target.TryGetCharacterTarget(out CharacterInstance unit)
                        && unit.IsPlayer()
                        && !playerParty.IsAssist(unit))
                    {
                        units.AddNotNullNoDuplicate(unit);
                    }
                }

                return poolableList;
            }
        }

        /// <summary>
        /// Pooled wrapper around FillTargetsKilledPerAttackRecursive.
        /// </summary>
        public static PoolableDictionary<SEntity, AttackContext> PoolTargetsKilledPerAttackRecursive(this AttackContext attack, out Dictionary<SEntity, AttackContext> killedPerAttack)
        {
            var poolableDictionary = PoolableDictionary<SEntity, AttackContext>.Pool(out killedPerAttack);

            attack.FillTargetsKilledPerAttackRecursive(killedPerAttack);

            return poolableDictionary;
        }

        /// <summary>
        /// Maps each killed main entity to the attack reporting the kill. Entries are overwritten
        /// during the pre-order walk, so when several attacks report the same entity the one
        /// visited last keeps it.
        /// </summary>
        public static void FillTargetsKilledPerAttackRecursive(this AttackContext attack, Dictionary<SEntity, AttackContext> killedPerAttack)
        {
            using (attack.PoolTargetsKilled(out List<Target> killed))
            {
                foreach (Target target in killed)
                {
                    SEntity mainEntity = target.GetMainEntity();
                    killedPerAttack[mainEntity] = attack;
                }
            }

            foreach (AttackContext complementary in attack.ComplementaryAttacks)
            {
                complementary.FillTargetsKilledPerAttackRecursive(killedPerAttack);
            }
        }

        /// <summary>
        /// Inverts the kill map into attack → killed entities. Every attack from EnumerateAttacks
        /// also gets an entry, empty if it killed nothing. The inner lists are pooled separately;
        /// the callers shown here release them with FreeValuesAndClear before the outer dictionary
        /// is disposed.
        /// </summary>
        public static PoolableDictionary<AttackContext, PoolableList<SEntity>> PoolFragsPerAttackRecursive(this AttackContext original, out Dictionary<AttackContext, PoolableList<SEntity>> frags)
        {
            var poolableDictionary = PoolableDictionary<AttackContext, PoolableList<SEntity>>.Pool(out frags);

            using (original.PoolTargetsKilledPerAttackRecursive(out Dictionary<SEntity, AttackContext> killed))
            using (original.EnumerateAttacks(out List<AttackContext> completeAttacks))
            {
                foreach (var killedPerAttack in killed)
                {
                    // The first entity for an attack creates that attack's pooled list; later
                    // entities are added to the same list.
                    if (!frags.TryGetValue(killedPerAttack.Value, out PoolableList<SEntity> targets))
                    {
                        targets = PoolableList<SEntity>.Pool();
                        frags[killedPerAttack.Value] = targets;
                    }

                    targets.List.AddNotNullNoDuplicate(killedPerAttack.Key);
                }

                // Gives attacks without kills an empty list, so consumers find a key for every
                // enumerated attack.
                foreach (AttackContext attack in completeAttacks)
                {
                    if (!frags.ContainsKey(attack)) frags[attack] = PoolableList<SEntity>.Pool();
                }
            }

            return poolableDictionary;
        }

        /// <summary>
        /// Turns each attack's killed entities into an enemy-or-boss count.
        /// </summary>
        public static PoolableDictionary<AttackContext, int> PoolEnemiesOrBossKilledPerAttackRecursive(this AttackContext attack, out Dictionary<AttackContext, int> killedPerAttack)
        {
            var poolableDictionary = PoolableDictionary<AttackContext, int>.Pool(out killedPerAttack);

            using (attack.PoolFragsPerAttackRecursive(out var toTest))
            {
                foreach (var killedPerAttacks in toTest)
                {
                    int killed = killedPerAttacks.Value.List.GetEnemiesOrBossCount();
                    killedPerAttack[killedPerAttacks.Key] = killed;
                }

                // The inner pooled lists are freed before the using block disposes the outer
                // dictionary; disposing only the outer handle would not release them.
                toTest.FreeValuesAndClear();
            }

            return poolableDictionary;
        }

        /// <summary>
        /// Same as the enemy count, but every killed entity is counted.
        /// </summary>
        public static PoolableDictionary<AttackContext, int> PoolTargetsKilledCountPerAttackRecursive(this AttackContext attack, out Dictionary<AttackContext, int> killedPerAttack)
        {
            var poolableDictionary = PoolableDictionary<AttackContext, int>.Pool(out killedPerAttack);

            using (attack.PoolFragsPerAttackRecursive(out var toTest))
            {
                foreach (var killedPerAttacks in toTest)
                {
                    killedPerAttack[killedPerAttacks.Key] = killedPerAttacks.Value.List.Count;
                }

                toTest.FreeValuesAndClear();
            }

            return poolableDictionary;
        }

        /// <summary>
        /// Predicts which attack in the sequence lands each killing blow. Copy k holds the base
        /// attack plus complementary attacks 1..k merged in order, so its pending damage is
        /// cumulative. Copies are then checked in order and each entity is credited to the first
        /// copy whose cumulative damage kills it. Example: HP 5, the base deals 3 and the first
        /// complementary deals 3; copy 0 leaves the entity alive, copy 1 totals 6, so the kill goes
        /// to that complementary.
        /// </summary>
        public static PoolableDictionary<SEntity, AttackContext> Predictive_PoolTargetsKilledPerAttackRecursive(this AttackContext attack, out Dictionary<SEntity, AttackContext> killedPerAttack)
        {
            var poolableDictionary = PoolableDictionary<SEntity, AttackContext>.Pool(out killedPerAttack);

            using (PoolableDictionary<AttackContext, AttackContext>.Pool(out var copyPerCurrentAttack))
            using (PoolableList<AttackContext>.Pool(out var copyAttacks))
            {
                // The first copy starts from a pooled context and absorbs the base attack, so its
                // cloned damage entries are bound to the copy, not to the original.
                var copyBase = StaticPooler<AttackContext>.Get();
                copyBase.Merge(attack);

                copyPerCurrentAttack[copyBase] = attack;
                copyAttacks.Add(copyBase);
                
                foreach (AttackContext complementary in attack.ComplementaryAttacks)
                {
                    var copy = StaticPooler<AttackContext>.Get();
                    // Merging the previous copy first carries over all earlier damage before the
                    // current complementary attack is added, which is what makes each copy
                    // cumulative.
                    copy.Merge(copyAttacks.Last());
                    copy.Merge(complementary);

                    // Copies are mapped back to the real attacks so the result names the original
                    // attack, not a temporary copy.
                    copyPerCurrentAttack[copy] = complementary;
                    copyAttacks.Add(copy);
                }

                foreach (AttackContext copy in copyAttacks)
                {
                    using (copy.PoolAllTargets(out List<Target> targets))
                    {
                        foreach (Target target in targets)
                        {
                            SEntity entity = target.GetMainEntity();
                            
                            // ContainsKey keeps the earliest crediting attack: an entity already
                            // credited by a shorter prefix is not reassigned by later copies.
                            if (!killedPerAttack.ContainsKey(entity) && copy.WillBeKilled(entity) && copyPerCurrentAttack.TryGetValue(copy, out AttackContext mergedAttack))
                            {
                                killedPerAttack[entity] = mergedAttack;
                            }
                        }
                    }
                }
            }
            
            return poolableDictionary;
        }

        /// <summary>
        /// Only targets
        /// </summary>
        public static PoolableDictionary<Target, AttackContext> Predictive_PoolTargetsKilledPerAttackRecursive(this AttackContext attack, out Dictionary<Target, AttackContext> killedPerAttack)
        {
            // Same cumulative prediction, but the result is keyed by the Target objects of the
            // copies instead of by entity.
            var poolableDictionary = PoolableDictionary<Target, AttackContext>.Pool(out killedPerAttack);

            using (PoolableDictionary<AttackContext, AttackContext>.Pool(out var copyPerCurrentAttack))
            using (PoolableList<AttackContext>.Pool(out var copyAttacks))
            {
                var copyBase = StaticPooler<AttackContext>.Get();
                copyBase.Merge(attack);

                copyPerCurrentAttack[copyBase] = attack;
                copyAttacks.Add(copyBase);

                foreach (AttackContext complementary in attack.ComplementaryAttacks)
                {
                    var copy = StaticPooler<AttackContext>.Get();
                    copy.Merge(copyAttacks.Last());
                    copy.Merge(complementary);

                    copyPerCurrentAttack[copy] = complementary;
                    copyAttacks.Add(copy);
                }

                foreach (AttackContext copy in copyAttacks)
                {
                    using (copy.PoolAllTargets(out List<Target> targets))
                    {
                        foreach (Target target in targets)
                        {
                            SEntity entity = target.GetMainEntity();
                            bool entityAlreadyKilled = false;

                            // Different Target objects can share a main entity, so already-killed
                            // entities are found by scanning the keys and comparing main entities
                            // rather than by a key lookup.
                            foreach(Target killedTargets in killedPerAttack.Keys)
                            {
                                if(killedTargets.GetMainEntity().Equals(entity))
                                {
                                    entityAlreadyKilled = true;
                                    break;
                                }
                            }

                            if (!entityAlreadyKilled && copy.WillBeKilled(entity) && copyPerCurrentAttack.TryGetValue(copy, out AttackContext mergedAttack))
                            {
                                killedPerAttack[target] = mergedAttack;
                            }
                        }
                    }
                }
            }

            return poolableDictionary;
        }

        /// <summary>
        /// Checks the attack and its direct complementary attacks for the ability, in enumeration
        /// order.
        /// </summary>
        public static PoolableList<AttackContext> PoolAttacksWithAbility(this AttackContext attack, Ability ability, out List<AttackContext> attacks)
        {
            var poolableList = PoolableList<AttackContext>.Pool(out attacks);

            foreach (AttackContext complete in attack.EnumerateAttacks())
            {
                if(complete.HasAbility(ability))
                {
                    attacks.Add(complete);
                }
            }

            return poolableList;
        }

        /// <summary>
        /// Lazy iterator over the attack and then its direct complementary attacks; a null attack
        /// yields nothing. Unlike the list overload, it does not remove duplicate complementary
        /// attacks.
        /// </summary>
        public static IEnumerable<AttackContext> EnumerateAttacks(this AttackContext attack)
        {
            if(attack == null)
            {
                yield break;
            }

            yield return attack;

            foreach(AttackContext complementary in attack.ComplementaryAttacks)
            {
                yield return complementary;
            }
        }
        
        /// <summary>
        /// Builds the same sequence eagerly in a pooled list: the attack first, then its direct
        /// complementary attacks, dropping nulls and repeats. A null attack gives an empty list.
        /// </summary>
        public static PoolableList<AttackContext> EnumerateAttacks(this AttackContext attack, out List<AttackContext> allAttacks)
        {
            var poolableList = PoolableList<AttackContext>.Pool(out allAttacks);

            if (attack != null)
            {
                allAttacks.Add(attack);

                foreach (AttackContext complementary in attack.ComplementaryAttacks)
                {
                    allAttacks.AddNotNullNoDuplicate(complementary);
                }
            }

            return poolableList;
        }
    }
}
