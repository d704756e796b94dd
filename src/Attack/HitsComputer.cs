/*
 * Builds the hits of an attack. Each hit collects its actual targets and computes each target's
 * damage. It then chains area damage from destroyed destructibles and from reaper kills, and may
 * add one ricochet hit. Compute runs ComputeHit once per hit allowed by the weapon's hit count and
 * ammo. Targets reached only through area damage or ricochets go into a pooled list, which is
 * registered as external targets on the attack afterwards. The area steps read the damages to see
 * what died, so they must follow the damage step. Blasts lives on this asset between calls and
 * holds nodes already struck by coil blasts.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "HitsComputer", menuName = "ValleLia/TacticMap/Attack/HitsComputer")]
    public class HitsComputer : AttackComputer
    {
        [SerializeField]
        private Characteristic _hitsPerAttack;
        [SerializeField]
        private Characteristic _damage;
        [SerializeField]
        private ApplyDamage _applyDamage;

        [Header("Ricochet")]
        [SerializeField]
        private AttackFactory _ricochetFactory;
        [SerializeField]
        private RangeComputer _rangeComputer;
        [SerializeField]
        private Ability _physicalAmmo;
        [SerializeField]
        private Ability _ricochetLeft;
        [SerializeField]
        private Ability _ricochetRight;
        [SerializeField]
        private Ability _ricochetForward;
        [SerializeField]
        private Characteristic _ricochetRange;
        /// <summary>
        /// Created lazily through RicochetRangeContext and reused by every ricochet;
        /// ComputeRicochet resets it before each exploration, so no state carries over between
        /// hits.
        /// </summary>
        private AttackRangeContext _ricochetRangeContext;

        [Header("Reaper")]
        [SerializeField]
        private AttackFactory _coilBlastFactory;
        [SerializeField]
        private Ability _forcePivotInRange;
        [SerializeField]
        private Ability _reaper;

        [Header("Piercing")]
        [SerializeField]
        private List<SPiercing> _piercings;


        /// <summary>
        /// Nodes already struck by coil blasts during the current reaper chain; shared by all
        /// nested area computations of a hit and cleared by ComputeAdditionalAoes only for a base
        /// attack.
        /// </summary>
        private List<Node> Blasts { get; set; } = new(100);
        private AttackRangeContext RicochetRangeContext => _ricochetRangeContext ??= new AttackRangeContext();


        /// <summary>
        /// Reads the raw hits-per-attack value from the attacker's weapon; GetHitCount is what caps
        /// it by the ammo left.
        /// </summary>
        public int GetHitsPerAttack(AttackContext attack)
        {
            return attack.Attacker.GetWeaponValue(_hitsPerAttack);
        }

        /// <summary>
        /// The piercing bonus itself is discarded; any piercing ability or more than one
        /// ammo-limited hit counts as multi-hit.
        /// </summary>
        public bool HasMultiHit(AttackContext attack)
        {
            return HasPiercing(attack, out int _) || GetHitCount(attack) > 1;
        }

        protected override void Compute(AttackContext attack)
        {
            int hitCount = GetHitCount(attack);
            // The pooled list gathers complementary and ricochet targets across all hits and is
            // returned to the pool when this block ends, so it is copied into the targets context
            // first.
            using (PoolableList<Target>.Pool(out List<Target> additionalTargets))
            {
                for (int i = 0; i < hitCount; i++)
                {
                    HitContext hit = StaticPooler<HitContext>.Get();
                    hit.Origin = attack.Origin;
                    hit.Direction = attack.Direction;
                    // The hit is registered on the attack before its targets and damages are
                    // filled in by ComputeHit.
                    attack.AddHit(hit);
                    ComputeHit(attack, hit, additionalTargets, true);
                }

                foreach (Target target in additionalTargets)
                {
                    attack.TargetsContext.AddExternal(target);
                }
            }
        }

        /// <summary>
        /// Example: 3 hits per attack, 2 ammo per attack, 5 ammo left gives 5 / 2 = 2 by integer
        /// division, then min(2, 3) = 2 hits; ammo per attack of zero or less skips the division
        /// and uses the raw hit count.
        /// </summary>
        private int GetHitCount(AttackContext attack)
        {
            int hitsPerAttack = GetHitsPerAttack(attack);
            WeaponInstance weapon = attack.Weapon;
            int ammoPerAttack = weapon.AmmoPerAttack;
            if (ammoPerAttack <= 0)
                return hitsPerAttack;
            return Mathf.Min(weapon.CurrentAmmo / ammoPerAttack, hitsPerAttack);
        }

        private void ComputeHit(AttackContext attack, HitContext hitContext, List<Target> additionalTargets, bool allowRicochet)
        {
            // Order matters: damages need the targets, and the area step looks up each target's
            // damage to see whether it was killed or destroyed.
            ComputeTargets(attack, hitContext);
            ComputeDamages(attack, hitContext);
            ComputeAdditionalAoes(attack, hitContext, additionalTargets);
            if (allowRicochet)
                ComputeRicochet(attack, hitContext, additionalTargets);
        }

        private void ComputeTargets(AttackContext attack, HitContext hitContext)
        {
            // Only actual targets that compute damage are taken here; piercing adds potential
            // targets on top through AddPiercingTargets.
            TargetList usableTargets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.ActualOnlyWithComputeDamage);
            hitContext.AddTargets(usableTargets);
            AddPiercingTargets(attack, hitContext);

            foreach (Target target in usableTargets)
            {
                // Each usable target is recorded in both this attack's and its base attack's
                // target data.
                attack.TargetsDataContext.Add(target, attack);
                attack.GetBase().TargetsDataContext.Add(target, attack);
            }
        }

        private void ComputeDamages(AttackContext attack, HitContext hitContext)
        {
            TargetList targets = hitContext.Targets;
            // The pooled dictionary is handed to the hit before being filled, so the hit's Damages
            // is the same dictionary that ComputeDamage writes into.
            PoolableDictionary<Target, DamageContext> pooledDictionary = PoolableDictionary<Target, DamageContext>.Pool();
            Dictionary<Target, DamageContext> damages = pooledDictionary.Dictionary;
            hitContext.AddDamages(pooledDictionary);
            foreach (Target target in targets)
            {
                ComputeDamage(attack, damages, target);
            }
        }

        private void ComputeDamage(AttackContext attack, Dictionary<Target, DamageContext> damages, Target target)
        {
            DamageContext damage = DamageContext.Pool(target, attack);
            _applyDamage.ComputeDamage(damage);
            // Keyed by target; if the same target appears twice, the later context replaces the
            // earlier one.
            damages[target] = damage;
        }

        private void ComputeAdditionalAoes(AttackContext attack, HitContext hitContext, List<Target> additionalTargets)
        {
            using PoolableList<Target> scope = hitContext.Targets.Pool();
            // The loop walks a pooled list taken from the hit's targets, while the area chains add
            // new complementary targets to hitContext.Targets and this dictionary.
            Dictionary<Target, DamageContext> damages = hitContext.Damages;
            foreach (Target target in scope.List)
            {
                TryComputeComplementaryAoe(target, attack, hitContext, damages, additionalTargets, Blasts);
            }

            // Nodes blasted while computing a hit of a derived attack stay in Blasts until a base
            // attack's area step ends.
            if (attack.IsBase())
            {
                Blasts.Clear();
            }
        }

        private void TryComputeComplementaryAoe(Target target, AttackContext attack, HitContext hitContext, Dictionary<Target, DamageContext> damages, List<Target> additionalTargets, List<Node> blasts)
        {
            if (TryGetDestructibleAoe(target, attack, damages, out AttackContext aoe))
            {
                attack.AddDestructibleAOE(aoe);
                ComputeDestructibleAoeDamage(hitContext, aoe, target.Destructible, additionalTargets, blasts);
            }

            // Remembers how many nodes were blasted before this reaper, so the nodes added by
            // TryGetReaperAoe can be split off.
            int blastCount = blasts.Count;
            if (TryGetReaperAoe(target, attack, damages, blasts, out aoe))
            {
                using (aoe)
                using (PoolableList<Node>.Pool(out List<Node> newBlasts))
                {
                    // The new nodes are removed so the Contains check in ComputeReaperAoeDamage
                    // skips only nodes from earlier reapers, then restored so later reapers skip
                    // them. Example: blasts [A], this reaper adds B and C; damage skips A only,
                    // then blasts becomes [A, B, C].
                    newBlasts.AddRange(blasts.GetRange(blastCount, blasts.Count - blastCount));
                    blasts.RemoveRange(blastCount, newBlasts.Count);
                    ComputeReaperAoeDamage(hitContext, aoe, additionalTargets, blasts);
                    blasts.AddRange(newBlasts);
                    // Merging happens before the using block disposes the reaper aoe, whereas a
                    // destructible aoe is handed to the attack through AddDestructibleAOE.
                    attack.Merge(aoe);
                }
            }
        }

        private bool TryGetDestructibleAoe(Target target, AttackContext attack, Dictionary<Target, DamageContext> damages, out AttackContext aoe)
        {
            aoe = null;
            if (!IsTargetValidDestructible(target, attack, damages))
                return false;

            // The area attack comes from the destructible itself and may be null, in which case no
            // chain starts.
            aoe = target.Destructible.GetAttack(attack);
            return aoe != null;
        }

        private bool IsTargetValidDestructible(Target target, AttackContext attack, Dictionary<Target, DamageContext> damages)
        {
            // The hit must have destroyed the destructible, and the destructible must not own this
            // attack, the base attack or any of the base's destructible area attacks; this stops
            // an explosion from setting off its own source again.
            if (!damages[target].IsDestructibleKilled || target.Destructible == null || target.Destructible.OwnsAttack(attack))
                return false;

            if (attack.BaseAttack != null)
            {
                AttackContext baseAttack = attack.GetBase();
                if (target.Destructible.OwnsAttack(baseAttack))
                    return false;

                foreach (AttackContext aoeAoe in baseAttack.DestructibleAOEs)
                {
                    if (target.Destructible.OwnsAttack(aoeAoe))
                        return false;
                }
            }

            return true;
        }

        private void ComputeDestructibleAoeDamage(HitContext hitContext, AttackContext aoe, Destructible destructible, List<Target> additionalTargets, List<Node> blasts)
        {
            using TargetList targets = aoe.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.ActualOnly);
            foreach (Target target in targets)
            {
                // Every actual target of the explosion is damaged except the exploding
                // destructible itself.
                if (target.TargetType != ETargetType.Destructible || target.Destructible != destructible)
                {
                    ComputeDestructibleAoeDamage(aoe, hitContext, destructible, target, additionalTargets, blasts);
                }
            }
        }

        private void ComputeDestructibleAoeDamage(AttackContext aoe, HitContext hitContext, Destructible destructible, Target target, List<Target> additionalTargets, List<Node> blasts)
        {
            // Uses the damage the area attack dealt on the destructible; when that is zero or
            // less, falls back to the destructible weapon's damage characteristic, or to its
            // ElevationOffset when it has no weapon.
            int damage = aoe.GetDamageDoneOn(destructible);
            if (damage <= 0 && destructible != null)
            {
                damage = destructible.Weapon.IsNull() ? destructible.ElevationOffset : destructible.Weapon.GetValue(_damage);
            }

            // A target not yet in this hit gets a new complementary damage context with the area
            // attack's reductions; an existing one has reductions summed unclamped and damage
            // added, e.g. existing reduction 2 plus 1 gives 3.
            if (!TryGetDamageForTarget(hitContext, target, out DamageContext damages))
            {
                damages = DamageContext.Pool(target, aoe);
                target.SetAsComplementary();
                hitContext.Damages[target] = damages;
                hitContext.Targets.Add(target);
                // Null-conditional, so a caller may pass no list of additional targets.
                additionalTargets?.Add(target);

                foreach (EDamageReductionType type in DamageContext.DamageReductionTypes)
                {
                    int reduction = aoe.GetDamageReductionFor(target, type);
                    damages.SetDamageReduction(type, reduction);
                }
                damages.SetDamage(damage);
            }
            else
            {
                foreach (EDamageReductionType type in DamageContext.DamageReductionTypes)
                {
                    int reduction = aoe.GetDamageReductionFor(target, type);
                    int existingReduction = damages.GetDamageReductionUnclamped(type);
                    damages.SetDamageReduction(type, existingReduction + reduction);
                }
                damages.AddDamage(damage);
            }

            // Recursing on each damaged target lets a destructible destroyed by this explosion
            // start its own; IsTargetValidDestructible keeps the chain from returning to an attack
            // it already owns.
            TryComputeComplementaryAoe(damages.CurrentTarget, aoe, hitContext, hitContext.Damages, additionalTargets, blasts);
        }

        private bool TryGetDamageForTarget(HitContext hitContext, Target target, out DamageContext context)
        {
            context = null;
            // Linear scan using Matches rather than key equality, so a different Target instance
            // for the same target reuses the existing context.
            foreach (KeyValuePair<Target, DamageContext> pair in hitContext.Damages)
            {
                if (!pair.Key.Matches(target))
                    continue;

                context = pair.Value;
                return true;
            }

            return false;
        }

        private bool TryGetReaperAoe(Target target, AttackContext attack, Dictionary<Target, DamageContext> damages, List<Node> blasts, out AttackContext aoe)
        {
            aoe = null;
            if (!IsTargetValidReaper(target, attack, damages))
                return false;

            CharacterInstance attacker = attack.Attacker;
            // Pooled context that collects one coil blast per neighbouring node of the killed
            // target that holds enemies.
            aoe = StaticPooler<AttackContext>.Get();
            Node targetNode = target.GetNode();
            using (attack.Graph.PoolNeighbours(targetNode, out List<Node> neighbours))
            {
                using (attack.Graph.PoolNodesWithEnemies(neighbours, out List<Node> nodesWithEnemies))
                {
                    // The attacker holds _forcePivotInRange only inside this scope, while the coil
                    // blasts are created.
                    using (AddTemporaryAbilityScope.Pool(attacker, _forcePivotInRange))
                    {
                        // Nodes are marked as blasted before the blasts are created, so later
                        // reapers in the chain skip them.
                        blasts.AddRange(nodesWithEnemies);
                        foreach (Node node in nodesWithEnemies)
                        {
                            using AttackContext blast = _coilBlastFactory.CreateAttack(attack, attack.Graph, attacker, attacker.CurrentNode, node);
                            aoe.Merge(blast);
                        }

                        // With no enemy neighbours the pooled context is disposed and false is
                        // returned.
                        if (nodesWithEnemies.IsNullOrEmpty())
                        {
                            aoe.Dispose();
                            aoe = null;
                        }
                    }
                }
            }
            return aoe != null;
        }

        private bool IsTargetValidReaper(Target target, AttackContext attack, Dictionary<Target, DamageContext> damages)
        {
            // Only an enemy character killed by an attack that has the reaper ability triggers the
            // coil blasts.
            if (target.TargetType == ETargetType.Character && target.IsEnemy() && attack.HasAbility(_reaper))
            {
                if (damages[target].IsTargetKilled)
                {
                    return true;
                }
            }
            return false;
        }

        private void ComputeReaperAoeDamage(HitContext hitContext, AttackContext aoe, List<Target> additionalTargets, List<Node> blasts)
        {
            using TargetList targets = aoe.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.ActualOnly);
            foreach (Target target in targets)
            {
                // Targets on nodes blasted by earlier reapers are skipped; unlike the destructible
                // path, the damaged characters do not start further chains from here.
                if (blasts.Contains(target.GetNode()))
                    continue;

                if (target.TargetType != ETargetType.Character)
                    continue;

                if (!target.TryGetCharacterTarget(out CharacterInstance targetUnit))
                    continue;

                ComputeReaperAoeDamage(aoe, hitContext, target, targetUnit, additionalTargets, blasts);
            }
        }

        private void ComputeReaperAoeDamage(AttackContext aoe, HitContext hitContext, Target target, CharacterInstance targetUnit, List<Target> additionalTargets, List<Node> blasts)
        {
            // Falls back to the area attack weapon's damage characteristic when no damage is
            // recorded on the unit; damage stays as read if there is no weapon.
            int damage = aoe.GetDamageDoneOn(targetUnit);
            if (damage <= 0 && targetUnit != null)
            {
                WeaponInstance weapon = aoe?.Weapon;
                if (weapon.IsNotNull())
                {
                    damage = weapon.GetValue(_damage);
                }
            }

            // Same merge rules as the destructible path: new targets become complementary,
            // existing ones accumulate reductions and damage.
            if (!TryGetDamageForTarget(hitContext, target, out DamageContext damages))
            {
                damages = DamageContext.Pool(target, aoe);
                target.SetAsComplementary();
                hitContext.Damages[target] = damages;
                hitContext.Targets.Add(target);
                additionalTargets?.Add(target);

                foreach (EDamageReductionType type in DamageContext.DamageReductionTypes)
                {
                    int reduction = aoe.GetDamageReductionFor(target, type);
                    damages.SetDamageReduction(type, reduction);
                }
                damages.SetDamage(damage);
            }
            else
            {
                foreach (EDamageReductionType type in DamageContext.DamageReductionTypes)
                {
                    int reduction = aoe.GetDamageReductionFor(target, type);
                    int existingReduction = damages.GetDamageReductionUnclamped(type);
                    damages.SetDamageReduction(type, existingReduction + reduction);
                }
                damages.AddDamage(damage);
            }
        }

        private void ComputeRicochet(AttackContext attack, HitContext hitContext, List<Target> additionalTargets)
        {
            // Reset runs even when no ricochet follows, so stale explored nodes never leak into
            // the next ricochet.
            RicochetRangeContext.Reset();
            if (hitContext.Targets.IsNullOrEmpty() || !TryGetRicochetDirection(attack, out EDirection direction))
                return;

            // The ricochet starts from the node of the hit's first target.
            Node node = hitContext.Targets[0].GetNode();
            // The weapon's ricochet range is used first; zero falls back to the attacker's own
            // characteristic. Example: range 3 gives min 1, max 3.
            int range = attack.Attacker.GetWeaponCharacteristicValue(_ricochetRange);
            if (range == 0)
                range = attack.Attacker.GetCharacteristicValue(_ricochetRange);

            Vector2Int rangeMinMax = new(1, range);
            Node target;
            using (PoolableList<Node>.Pool(out List<Node> aoeNodes))
            {
                _rangeComputer.ExploreDirection(attack, node, RicochetRangeContext, direction, rangeMinMax);
                RicochetRangeContext.FillNodes(aoeNodes, direction);
                // The first explored node in the ricochet direction, if any, becomes the
                // ricochet's target node.
                target = aoeNodes.SafeGet(0);
                // Explored nodes join the attack's area nodes without nulls or duplicates.
                attack.AoeContext.Nodes.AddRangeNotNullNoDuplicate(aoeNodes);
            }
            using AttackContext ricochet = _ricochetFactory.CreateAttack(attack, attack.Graph, attack.Attacker, node, target, rangeMinMax);
            if (ricochet != null)
            {
                HitContext ricochetHit = StaticPooler<HitContext>.Get();
                ricochetHit.Origin = node;
                ricochetHit.Direction = direction;
                // A ricochet hit does not spend ammo.
                ricochetHit.ConsumeAmmo = false;
                // allowRicochet is false, so a ricochet never spawns another ricochet.
                ComputeHit(ricochet, ricochetHit, additionalTargets, false);
                attack.AddHit(ricochetHit);
                // The hit is computed on the ricochet attack, then attached to the original attack
                // so it is reported with the other hits.
                ricochetHit.SetAttack(attack);
                additionalTargets.AddRangeNotNullNoDuplicate(ricochetHit.Targets);
            }
        }

        /// <summary>
        /// Requires physical ammo; forward wins over left, and left over right, when several
        /// ricochet abilities are present. Left rotates the attack direction counterclockwise and
        /// right clockwise.
        /// </summary>
        private bool TryGetRicochetDirection(AttackContext attack, out EDirection direction)
        {
            if (!attack.HasAbility(_physicalAmmo))
            {
                direction = EDirection.None;
                return false;
            }

            if (attack.HasAbility(_ricochetForward))
            {
                direction = attack.Direction;
                return true;
            }

            if (attack.HasAbility(_ricochetLeft))
            {
                direction = attack.Direction.RotateCounterClockwise();
                return true;
            }

            if (attack.HasAbility(_ricochetRight))
            {
                direction = attack.Direction.RotateClockwise();
                return true;
            }

            direction = EDirection.None;
            return false;
        }

        private bool HasPiercing(AttackContext attack, out int bonus)
        {
            // The first matching entry in list order wins; bonuses from several piercing abilities
            // are not summed.
            foreach (SPiercing piercing in _piercings)
            {
                if (!attack.HasAbility(piercing.ability))
                    continue;
                bonus = piercing.additionalTargets;
                return true;
            }

            bonus = 0;
            return false;
        }

        private void AddPiercingTargets(AttackContext attack, HitContext hit)
        {
            if (!HasPiercing(attack, out int pierce))
                return;

            using TargetList targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.PotentialOnly);
            // Adds potential targets in list order, capped by the bonus. Example: bonus 2 with 5
            // potential targets adds 2; bonus 3 with 1 adds 1.
            for (int i = 0, c = Mathf.Min(pierce, targets.Count); i < c; i++)
            {
                hit.Targets.Add(targets[i]);
            }
        }

        [System.Serializable]
        private struct SPiercing
        {
            /// <summary>
            /// Serialized pair set in the inspector: the ability that grants piercing and how many
            /// extra targets it adds.
            /// </summary>
            public Ability ability;
            public int additionalTargets;
        }
    }
}
