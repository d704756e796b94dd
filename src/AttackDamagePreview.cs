/*
 * Collects the attack previews shown on the tactic map into one shared asset and answers
 * per-entity questions about them. It holds a main preview built by merging attacks, a merged sync
 * attack, a merged delayed-hit attack and a flat target list, and reports whether an entity is hit
 * and how much damage it takes. Preview, BeforePerformAttack and PreviewDH fill these contexts and
 * the target list, then notify registered callbacks. BlockScope defers those notifications so that
 * a burst of changes produces a single update when the scope is disposed. While an attack is being
 * performed it replaces the preview as CurrentAttack until ClearPerformedAttack restores it.
 */
namespace Rentetor.ValleLia.TacticMap {
    using System;
    using System.Collections.Generic;
    using Rentetor.ValleLia.Pathfinding;
    using Rentetor.ValleLia.TacticMap.Attack;
    using Rentetor.ValleLia.TacticMap.Weapons;
    using Rentetor.Tools;
    using UnityEngine;
    
    [CreateAssetMenu(fileName = "AttackDamagePreview", menuName = "ValleLia/TacticMap/Attack/AttackDamagePreview")]
    public class AttackDamagePreview : RentetorScriptableObject {
        
        /// <summary>
        /// These shared attack contexts may hold no object, so readers go through SafeGetObject or
        /// explicit null checks.
        /// </summary>
        [SerializeField]
        private Rentetor.ValleLia.TacticMap.Attack.AttackContextReference _attackPreview;
        [SerializeField]
        private Rentetor.ValleLia.TacticMap.Attack.AttackContextReference _syncsPreview;
        [SerializeField]
        private Rentetor.ValleLia.TacticMap.Attack.AttackContextReference _delayedHitsPreview;
        /// <summary>
        /// PreviewDH writes each delayed hit's nodes into this shared list before creating that
        /// hit's attack, and writes the saved contents back afterwards.
        /// </summary>
        [SerializeField]
        private Rentetor.ValleLia.Pathfinding.NodeListValue _overrideAoeNodes;
        [SerializeField]
        private Rentetor.ValleLia.TacticMap.Attack.TargetListValue _targets;
        [SerializeField]
        private AttackFactory _factory;
        [SerializeField]
        private AoeComputer _aoeComputer;
        [SerializeField]
        private EquipWeapon _equipWeapon;
        
        private AttackContext MergedSyncAttack => _syncsPreview.SafeGetObject();
        private AttackContext DHAttack => _delayedHitsPreview.SafeGetObject();
        
        /// <summary>
        /// Callbacks are kept in a set created on first use, so registering the same delegate twice
        /// keeps a single entry.
        /// </summary>
        private HashSet<System.Action> _onUpdateAction;
        private HashSet<System.Action> OnUpdateAction => _onUpdateAction ??= new HashSet<System.Action>();
        
        private List<Target> Targets => _targets.SafeGetValue();
        
        /// <summary>
        /// A performed attack takes precedence over the preview; with neither set this is null.
        /// </summary>
        public AttackContext CurrentAttack => PerformedAttack ?? _attackPreview.SafeGetObject();
        private AttackContext PerformedAttack { get; set; }
        
        /// <summary>
        /// Set by an SBlockUpdates scope; while true, update requests are only counted in
        /// RequestedUpdates.
        /// </summary>
        private bool Blocked { get; set; }
        private int RequestedUpdates { get; set; }
        
        /// <summary>
        /// Removing first and then adding only when toggle is true means calling twice with true
        /// leaves one entry, and calling with false unsubscribes.
        /// </summary>
        public void Register(UnityEngine.Object obj, Action callback, bool toggle) {
            OnUpdateAction.Remove(callback);
            if (toggle) OnUpdateAction.Add(callback);
        }
        
        /// <summary>
        /// Callbacks fire only if the target list had entries before clearing; resetting the attack
        /// alone does not notify.
        /// </summary>
        public void Clear() {
            ClearAttack();
            if (ClearTargets()) CallOnUpdateCallback();
        }
        
        /// <summary>
        /// The preview context is created on first use and then reused. Old targets are dropped,
        /// but the preview's earlier AoE and hits are not reset here, so successive calls
        /// accumulate into the same context.
        /// </summary>
        public void Preview(AttackContext attack) {
            ClearTargets();
            var preview = _attackPreview.SafeGetObject();
            if (preview == null) {
                _attackPreview.SetObject(preview = new AttackContext());
            }
            Merge(attack, preview);
            FillTargetsFromAttack(preview);
            CallOnUpdateCallback();
        }
        
        /// <summary>
        /// Copies the source's AoE and hits into the preview, then those of every extra attack
        /// gathered recursively into a pooled list that is released when the using block ends.
        /// </summary>
        private static void Merge(AttackContext source, AttackContext preview) {
            preview.MergeAoe(source);
            preview.MergeHits(source);
            using (source.PoolExtraAttacksRecursive(out var extraAttacks)) {
                foreach (var extra in extraAttacks) {
                    preview.MergeAoe(extra);
                    preview.MergeHits(extra);
                }
            }
        }
        
        /// <summary>
        /// Each call clears the targets and refills them from the accumulated preview, so after the
        /// loop the targets reflect every merged attack. Callbacks fire once per attack unless
        /// updates are blocked.
        /// </summary>
        public void Preview(List<AttackContext> attacks) {
            foreach (var attack in attacks) {
                Preview(attack);
            }
        }
        
        /// <summary>
        /// ClearAttack runs while PerformedAttack still holds the previous value, so it either
        /// detaches an earlier performed attack or resets the preview. The new attack then becomes
        /// CurrentAttack and supplies the targets.
        /// </summary>
        public void BeforePerformAttack(AttackContext attack) {
            ClearAttack();
            ClearTargets();
            PerformedAttack = attack;
            FillTargetsFromAttack(attack);
            CallOnUpdateCallback();
        }
        
        /// <summary>
        /// Falls back to the preview context, which BeforePerformAttack may already have reset; the
        /// targets are rebuilt from whatever it now holds.
        /// </summary>
        public void ClearPerformedAttack() {
            PerformedAttack = null;
            ClearTargets();
            FillTargetsFromAttack(CurrentAttack);
            CallOnUpdateCallback();
        }
        
        /// <summary>
        /// Only resets the delayed-hit context; targets collected from delayed hits stay in the
        /// list.
        /// </summary>
        public void ClearDHs() {
            ClearAttack(_delayedHitsPreview.SafeGetObject());
            CallOnUpdateCallback();
        }
        
        /// <summary>
        /// For each delayed hit that has a target, builds a pooled attack at its pivot with a
        /// default direction and applies the AoE computer. The result replaces the hit's stored
        /// nodes, but an empty AoE leaves them as they were. Nothing is previewed or notified.
        /// </summary>
        public void RecomputeDHsWithTargetAOEs(TacticMapGraph graph, IReadOnlyList<DelayedHit> delayedHits) {
            foreach (var dh in delayedHits) {
                if (dh.Target.IsNull()) continue;
                if (dh.weaponSheet.IsNotNull()) {
                    // When the equipped weapon's sheet differs from the hit's, the attacker is
                    // given that sheet before the AoE is computed.
                    if (dh.attacker?.EquippedWeapon?.Sheet != dh.weaponSheet) _equipWeapon.TryEquip(dh.attacker, dh.weaponSheet);
                }
                // These scopes are disposed at the end of each iteration, so each one covers a
                // single attacker.
                using var _ = UnitAbilityCache.ComputeCacheScope(dh.attacker);
                using var __ = _aoeComputer.ComputeCache(dh.attacker, graph);
                using var attack = StaticPooler<AttackContext>.Get();
                attack.TryReset(graph, dh.attacker, dh.origin, dh.pivot);
                // The pivot is the only range node, so the AoE is computed around that single
                // node.
                attack.RangeContext.Nodes.Add(dh.pivot);
                attack.SetDirection(default);
                _aoeComputer.Apply(attack);
                if (attack.AoeContext.Nodes.Count > 0) dh.nodes.Synchronize(attack.AoeContext.Nodes);
            }
        }
        /// <summary>
        /// Unlike RecomputeDHsWithTargetAOEs, hits without a target are included here. Each attack
        /// is merged into the delayed-hit preview, which is not reset here, and its targets are
        /// appended without clearing the list first.
        /// </summary>
        public void PreviewDH(TacticMapGraph graph, List<DelayedHit> delayedHits) {
            if (delayedHits.IsNullOrEmpty()) return;
            var preview = _delayedHitsPreview.SafeGetObject();
            if (!_delayedHitsPreview.HasValue) {
                _delayedHitsPreview.SetObject(preview = new AttackContext());
            }
            // save is synchronized back into the override nodes after the loop, so the shared list
            // ends as it started.
            using var _ = _overrideAoeNodes.GetValue.Pool(out var save);
            foreach (var dh in delayedHits) {
                if (dh.weaponSheet.IsNotNull()) {
                    if (dh.attacker?.EquippedWeapon?.Sheet != dh.weaponSheet) _equipWeapon.TryEquip(dh.attacker, dh.weaponSheet);
                }
                _overrideAoeNodes.SafeSynchronize(dh.nodes);
                using var __ = UnitAbilityCache.ComputeCacheScope(dh.attacker);
                using var ___ = _aoeComputer.ComputeCache(dh.attacker, graph);
                using var ____ = _factory.LockClearGraphScope();
                using var attack = _factory.CreateAttack(graph, dh.attacker, dh.origin, dh.pivot);
                Merge(attack, preview);
                FillTargetsFromAttack(attack);
            }
            _overrideAoeNodes.SafeSynchronize(save);
            CallOnUpdateCallback();
        }
        
        /// <summary>
        /// While updates are blocked, a request is only counted, and the count is flushed as one
        /// update when the block scope ends.
        /// </summary>
        public void CallOnUpdateCallback() {
            if (Blocked) {
                RequestedUpdates++;
                return;
            }
            PerformUpdate();
        }
        
        /// <summary>
        /// Disposing ends the block and runs one update if any were requested meanwhile. Blocked is
        /// a flag rather than a counter, so disposing an inner scope also unblocks an outer one.
        /// </summary>
        public struct SBlockUpdates : IDisposable {
            
            public AttackDamagePreview preview;
            
            public SBlockUpdates(AttackDamagePreview preview) {
                this.preview = preview;
                this.preview.Blocked = true;
            }
            
            public void Dispose() {
                preview.Blocked = false;
                preview.TryPerformUpdate();
            }
            
        }
        
        /// <summary>
        /// The struct is returned as IDisposable and so is boxed; use it in a using statement so
        /// that Dispose runs.
        /// </summary>
        public IDisposable BlockScope() => new SBlockUpdates(this);
        
        /// <summary>
        /// Example: three CallOnUpdateCallback calls while blocked leave RequestedUpdates at 3. On
        /// dispose this logs the count, resets it to 0 and invokes the callbacks once.
        /// </summary>
        private void TryPerformUpdate() {
            if (RequestedUpdates > 0) {
                Debug.Log($"{name} <color=yellow>{RequestedUpdates}</color> updates this frame");
                RequestedUpdates = 0;
                PerformUpdate();
            }
        }
        
        private void PerformUpdate() {
            using var _ = OnUpdateAction.Pool(out var action);
            // Null entries are skipped by the null-conditional invoke.
            foreach (var a in action) a?.Invoke();
        }
        
        /// <summary>
        /// Checks the sources in order (current attack, merged sync attacks, delayed hits, then the
        /// target list) and returns true on the first match.
        /// </summary>
        public bool IsTarget(SEntity entity) {
            if (CurrentAttack.IsHit(entity)) {
                return true;
            }
            if (MergedSyncAttack.IsHit(entity)) {
                return true;
            }
            if (DHAttack.IsHit(entity)) {
                return true;
            }
            if (Targets.IsTarget(entity)) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Unlike the SEntity overload, this reads _attackPreview directly, so a performed attack
        /// is not consulted.
        /// </summary>
        public bool IsTarget(CharacterInstance instance) {
            if (_attackPreview.Object != null && _attackPreview.Object.IsHit(instance)) {
                return true;
            }
            if (_syncsPreview.Object != null && _syncsPreview.Object.IsHit(instance)) {
                return true;
            }
            if (_delayedHitsPreview.Object != null && _delayedHitsPreview.Object.IsHit(instance)) {
                return true;
            }
            if (_targets.GetValue.IsTarget(instance)) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Vehicles, destructibles, bosses and miners are checked with WillReceiveDamage instead of
        /// IsHit, in the same source order, again reading _attackPreview rather than CurrentAttack.
        /// </summary>
        public bool IsTarget(VehicleInstance instance) {
            if (_attackPreview.Object != null && _attackPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_syncsPreview.Object != null && _syncsPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_delayedHitsPreview.Object != null && _delayedHitsPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_targets.GetValue.IsTarget(instance)) {
                return true;
            }
            return false;
        }
        
        public bool IsTarget(Rentetor.ValleLia.TacticMap.Props.Destructible instance) {
            if (_attackPreview.Object != null && _attackPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_syncsPreview.Object != null && _syncsPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_delayedHitsPreview.Object != null && _delayedHitsPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_targets.GetValue.IsTarget(instance)) {
                return true;
            }
            return false;
        }
        
        public bool IsTarget(BossInstance instance) {
            if (_attackPreview.Object != null && _attackPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_syncsPreview.Object != null && _syncsPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_delayedHitsPreview.Object != null && _delayedHitsPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_targets.GetValue.IsTarget(instance)) {
                return true;
            }
            return false;
        }
        
        public bool IsTarget(MinerInstance instance) {
            if (_attackPreview.Object != null && _attackPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_syncsPreview.Object != null && _syncsPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_delayedHitsPreview.Object != null && _delayedHitsPreview.Object.WillReceiveDamage(instance)) {
                return true;
            }
            if (_targets.GetValue.IsTarget(instance)) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Per-entity preview values. damage comes from the main or delayed-hit attack,
        /// syncAttacksDamage from the merged sync attacks, and the three reduction fields are
        /// summed across both.
        /// </summary>
        public struct SAttackDamagePreview {
            
            public int damage;
            
            public int syncAttacksDamage;
            
            public int damageReduction;
            
            public int damageReductionCover;
            
            public int damageReductionSurge;
            
            public bool willDie;
            
            public bool isFirstHit;
            
            public bool isTarget;
            
            /// <summary>
            /// Adds the numeric fields and ORs the flags. Example: members taking 3 and 4 damage
            /// total 7, and willDie is true if any member dies.
            /// </summary>
            public void Cumul(SAttackDamagePreview other) {
                damage += other.damage;
                syncAttacksDamage += other.syncAttacksDamage;
                CumulReduction(other);
                willDie |= other.willDie;
                isFirstHit |= other.isFirstHit;
                isTarget |= other.isTarget;
            }
            
            public void CumulReduction(SAttackDamagePreview other) {
                damageReduction += other.damageReduction;
                damageReductionCover += other.damageReductionCover;
                damageReductionSurge += other.damageReductionSurge;
            }
            
        }
        
        /// <summary>
        /// Groups are totalled from their members. Otherwise the current attack fills the preview
        /// and the sync attack adds its damage and reductions. When neither attack targets the
        /// entity, a delayed hit with positive damage replaces the whole preview, dropping the sync
        /// part.
        /// </summary>
        public bool TryGetDamage(SEntity entity, out SAttackDamagePreview preview) {
            if (TryGetEntityGroupDamage(entity, out preview)) return preview.damage > 0;
            
            TryGetDamage(CurrentAttack, entity, out preview);
            if (TryGetDamage(MergedSyncAttack, entity, out var syncPreview)) {
                preview.syncAttacksDamage = syncPreview.damage;
                preview.CumulReduction(syncPreview);
            }
            if (!preview.isTarget && !syncPreview.isTarget) {
                if (TryGetDamage(DHAttack, entity, out var dhPreview)) {
                    preview = dhPreview;
                }
            }
            // This overrides the per-attack willDie with the entity's own check against the total.
            // Example: 5 main damage plus 3 sync damage tests survival against 8.
            preview.willDie = !entity.IsAliveAfterDamage(preview.damage + preview.syncAttacksDamage);
            return preview.damage > 0;
        }
        
        /// <summary>
        /// Returns true for any group, even one whose members take no damage, so the caller skips
        /// the single-entity path. Non-groups return false with a default preview.
        /// </summary>
        private bool TryGetEntityGroupDamage(SEntity entity, out SAttackDamagePreview preview) {
            preview = default;
            if (entity.entity is not IEntityGroup group) return false;
            using (PoolableList<SEntity>.Pool(out var entities)) {
                group.FillEntities(entities);
                bool isAtLeastOneEntityDamaged = false;
                foreach (var component in entities) {
                    isAtLeastOneEntityDamaged |= TryGetDamage(component, out var individualPreview);
                    preview.Cumul(individualPreview);
                }
                return true;
            }
        }
        
        /// <summary>
        /// Reads every value from one attack; the result is true only for strictly positive damage.
        /// </summary>
        private bool TryGetDamage(AttackContext attack, SEntity entity, out SAttackDamagePreview preview) {
            preview = default;
            
            preview.damage = attack.GetFutureDamageReceivedBy(entity);
            preview.damageReduction = attack.GetDamageReductionFor(entity);
            preview.damageReductionCover = attack.GetDamageReductionFor(entity, Damage.EDamageReductionType.Cover);
            preview.damageReductionSurge = attack.GetDamageReductionFor(entity, Damage.EDamageReductionType.Surge);
            preview.isFirstHit = attack.IsFirstHit(entity);
            preview.isTarget = attack.IsTarget(entity);
            preview.willDie = attack.WillBeKilled(entity);
            return preview.damage > 0;
        }
        
        /// <summary>
        /// False whenever no damage is previewed, even if willDie is set.
        /// </summary>
        public bool WillDie(SEntity entity) => TryGetDamage(entity, out var preview) && preview.willDie;
        
        /// <summary>
        /// A performed attack is only detached, not reset; otherwise the preview context is reset
        /// in place. When both are null, the first branch applies.
        /// </summary>
        private void ClearAttack() {
            if (CurrentAttack == PerformedAttack) {
                PerformedAttack = null;
                return;
            }
            ClearAttack(CurrentAttack);
        }
        
        private void ClearAttack(AttackContext attack) {
            if (attack == null) return;
            attack.Reset();
        }
        
        /// <summary>
        /// Returns whether the list had entries before clearing; UpdateTargets runs on the entries
        /// that were removed.
        /// </summary>
        private bool ClearTargets() {
            using var targets = _targets.GetValue.Pool();
            _targets.Clear();
            targets.List.UpdateTargets();
            return !targets.List.IsNullOrEmpty();
        }
        
        /// <summary>
        /// Adds the attack's targets, skipping nulls and entries already present, so repeated fills
        /// from an accumulated preview add no duplicates.
        /// </summary>
        private void FillTargetsFromAttack(AttackContext attack) {
            if (attack == null) return;
            using (attack.PoolAllTargets(out var targets)) {
                _targets.AddRangeNotNullNoDuplicate(targets);
            }
        }
        
    }
    
}
