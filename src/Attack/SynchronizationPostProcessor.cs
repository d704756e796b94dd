/*
 * Works out which other party members join a player attack with synchronized actions, then plays
 * those actions one after another. Two search algorithms are available. When _useNewAlgo is set,
 * the shared ComputationContext is reset from the original attack, and the computers are asked for
 * one more sync at a time until none answers. Otherwise a round-based search builds
 * SynchronizationContexts: each round's synced attacks seed the contexts of the next round, up to
 * MAXROUNDS. PostProcess hands the syncs to RunActions, which equips weapons, plays fx, runs each
 * attack or special action, and then applies the germi style and chiropractics statuses to every
 * participant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.Localization;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "SynchronizationPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/SynchronizationPostProcessor")]
    public class SynchronizationPostProcessor : AttackPostProcessor
    {
        /// <summary>
        /// Creates attack contexts for both algorithms; it is handed to every
        /// SynchronizationContext and to ComputationContext.Reset.
        /// </summary>
        [SerializeField] private AttackFactory _factory;

        [SerializeField] private AttackManager _manager = null;
        [SerializeField] private EquipWeapon _equip = null;
        [SerializeField] private CharacterParty _playerParty = null;
        [SerializeField] private TacticMapFlowManager _flow = null;
        [SerializeField] private AbilityUsesCount _abilityUsesCountTable = null;
        [SerializeField] private AbilitySpecialActionsTable _abilitySpecialActionsTable = null;
        [SerializeField] private FxHandle _fxFrontA = default;
        [SerializeField] private FxHandle _fxFrontB = default;
        [SerializeField] private FxHandle _fxBackA = default;
        [SerializeField] private FxHandle _fxBackB = default;
        [SerializeField] private AttackPostProcess _attackPostProcess = null;
        /// <summary>
        /// Chooses NewGetSyncs over the round-based Old_TryAnticipateAllSynchronizedAttacks in
        /// TryAnticipateAllSynchronizedAttacks.
        /// </summary>
        [SerializeField] private bool _useNewAlgo;
        /// <summary>
        /// Order matters: in both algorithms, the first computer that reports a sync supplies it
        /// for that step, and later computers are not asked.
        /// </summary>
        [SerializeField] private List<SynchronizationBaseComputer> _computers;
        [SerializeField] private Status _germiStyle;
        [SerializeField] private Status _chiropracticsStatus = null;
        /// <summary>
        /// Checked only in TryGetSynchronizedAttacks, so it affects the round-based path and
        /// TryAnticipateSynchronization, not NewGetSyncs.
        /// </summary>
        [SerializeField] private bool _requireSpecialAction;
        [SerializeField] private Ability _desynchronization = null;
        [SerializeField] private LocalizedStringHandler _feedback;
        [SerializeField] private LocalizedStringHandler _missFeedback;
        [SerializeField] private Ability _combustionLv2;
        [SerializeField] private FlamePostProcessor _combustionPostProcessor = null;
        [SerializeField] private string _chiropracticsFeedback = "Chiropractics";

        private AttackContext _simulation;

        /// <summary>
        /// Caps the do-while loop of the round-based algorithm; reaching it ends the loop and logs
        /// an error.
        /// </summary>
        private const int MAXROUNDS = 20;

        /// <summary>
        /// One instance is reused for every computation, and Reset wipes its candidates and syncs,
        /// so it only ever holds the most recent result.
        /// </summary>
        private ComputationContext Computation = new ComputationContext();

        private AttackContext Simulation => _simulation ?? (_simulation = new AttackContext());

        /// <summary>
        /// Each found sync is added before the next query, so computers see the updated candidates
        /// and syncs. TryGetSync is evaluated before the i &lt; 100 test, so after 100 additions
        /// one more query runs and its result is dropped.
        /// </summary>
        public void NewGetSyncs(AttackContext original)
        {
            var i = 0;
            Computation.Reset(original, _playerParty, _factory);
            while (TryGetSync(out var sync) && i < 100)
            {
                i++;
                Computation.AddSynchronizedAction(sync);
            }
        }

        /// <summary>
        /// Returns the first computer's sync, or default and false when no computer has one.
        /// </summary>
        private bool TryGetSync(out SSyncAction sync)
        {
            foreach (var computer in _computers)
            {
                if (computer.TryGetSync(Computation, out sync))
                {
                    return true;
                }
            }

            sync = default;
            return false;
        }

        /// <summary>
        /// Round 0 is the original attack's own context, filled with every sync the computers give.
        /// Each later round turns every synced attack of the previous round into a context chained
        /// to its parent, and keeps those contexts that yield at least one sync. Each round's
        /// contexts append their syncs to synchronizeAttacks.
        /// </summary>
        private bool Old_TryAnticipateAllSynchronizedAttacks(AttackContext attack, List<SSyncAction> synchronizeAttacks)
        {
            var context = CreateContext(attack);

            if (!TryGetSynchronizedAttacks(context, out var firstSyncAttack))
            {
                return false;
            }

            FillSynchronizedAttacks(context, firstSyncAttack);
            context.Fill(synchronizeAttacks);

            // currentRound is incremented inside the Debug.Log interpolation below. Removing or
            // moving that log would stop the counter, and MAXROUNDS would no longer bound the
            // loop. For example, the first pass logs Round 0 and leaves currentRound at 1.
            var currentRound = 0;
            using var currentContexts = PoolableList<SynchronizationContext>.Pool();
            using var nextContexts = PoolableList<SynchronizationContext>.Pool();

            nextContexts.List.Add(context);

            do
            {
                currentContexts.List.Clear();
                currentContexts.List.AddRange(nextContexts.List);
                nextContexts.List.Clear();
                Debug.Log("<color=blue>Synchronization</color>" + $" Round <color=red>{currentRound++}</color>" + $" Trigger <color=green>{currentContexts.List.Select((c) => c.GetSynchronizedAttacksCount()).Join("+")}</color> Synchronization attack", this);

                ComputeNextRound(currentContexts.List, nextContexts.List);

                foreach (var nextContext in nextContexts.List)
                {
                    nextContext.Fill(synchronizeAttacks);
                }
            }
            while (nextContexts.List.Count > 0 && currentRound < MAXROUNDS);

            // Still returns true after hitting the cap, since at least the first round produced
            // syncs.
            if (currentRound >= MAXROUNDS)
            {
                Debug.LogError($"Sync computation for ({attack}) exceeded rounds limit ({MAXROUNDS})!", this);
            }

            return true;
        }

        /// <summary>
        /// Only tells whether any computer offers a first sync, using the round-based computers. It
        /// skips the party and enemy-turn checks and ignores _useNewAlgo.
        /// </summary>
        public bool TryAnticipateSynchronization(AttackContext attack)
        {
            if (!attack.CanValidate() && !attack.HasBeenExecuted) return false;
            var context = CreateContext(attack);
            if (!TryGetSynchronizedAttacks(context, out var firstSyncAttack)) return false;

            return true;
        }

        public bool TryAnticipateAllSynchronizedAttacks(AttackContext attack, List<SSyncAction> synchronizeAttacks)
        {
            // Synchronization only follows attacks by a player party member, and never during the
            // enemy turn.
            if (!_playerParty.IsInParty(attack.Attacker) || _flow.IsEnemyTurn) return false;

            if (!attack.CanValidate() && !attack.HasBeenExecuted) return false;

            if (_useNewAlgo)
            {
                NewGetSyncs(attack);
                // Computation.syncs also holds the original attack's existing Synchronization
                // complementary attacks added by Reset. So this returns true when such attacks
                // exist, even if no computer finds a new sync.
                synchronizeAttacks.AddRange(Computation.syncs);
                return Computation.syncs.Count > 0;
            }

            return Old_TryAnticipateAllSynchronizedAttacks(attack, synchronizeAttacks);
        }

        /// <summary>
        /// Chooses the front or back fx pair from the attack direction. It places A 0.01 below and
        /// B 0.01 above the character on y, starts both without waiting on them, and then waits 9
        /// frames.
        /// </summary>
        public IEnumerator PlayFx(AttackContext attack)
        {
            CharacterInstance character = attack.Attacker;
            CharacterInstanceView view = character.View;
            EDirection direction = attack.Direction;
            SpriteRenderer spriteRenderer = view.Renderer;
            var isFront = CharacterInstanceView.IsFront(direction);
            var flipFx = CharacterInstanceView.GetFlip(direction);
            // The character is turned to face the attack direction before the fx are spawned.
            if (character.CurrentDirection != attack.Direction) view.ResetDirection(attack.Direction);
            FxHandle handle = isFront ? _fxFrontA : _fxBackA;
            FxHandle handle2 = isFront ? _fxFrontB : _fxBackB;
            Vector3 offset = new Vector3(0f, 0.01f, 0f);
            FxConfig fx = handle.Get(character.transform.position - offset, flipFx, 0, spriteRenderer.sortingLayerName);
            FxConfig fx2 = handle2.Get(character.transform.position + offset, flipFx, 0, spriteRenderer.sortingLayerName);
            CoroutineHelper.StartCoroutine(FxPlayer.Play(fx));
            CoroutineHelper.StartCoroutine(FxPlayer.Play(fx2));
            yield return Tick.WaitForFrames(9);
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // RunActions runs later, after this using block has released syncs, so it is given
            // syncs.Pool() and disposes that itself.
            using (PoolableList<SSyncAction>.Pool(out var syncs))
            {
                if (TryAnticipateAllSynchronizedAttacks(attack, syncs))
                {
                    postProcess = RunActions(attack, syncs.Pool());
                    return true;
                }

                postProcess = null;
                return false;
            }
        }

        private SynchronizationContext CreateContext(AttackContext attackContext) => new SynchronizationContext(attackContext, _factory);

        /// <summary>
        /// Chains the new context to the one whose synced attack produced it.
        /// </summary>
        private SynchronizationContext CreateContext(AttackContext attackContext, SynchronizationContext previousAttack) => new SynchronizationContext(attackContext, previousAttack, _factory);

        private bool TryGetSynchronizedAttacks(SynchronizationContext context, out SSyncAction attack)
        {
            // With _requireSpecialAction set, only attacks whose base is a special action can
            // trigger synchronization.
            if (_requireSpecialAction && !context.Attack.GetBase().IsSpecialAction)
            {
                attack = default;
                return false;
            }

            foreach (SynchronizationBaseComputer computer in _computers)
            {
                if (computer.TryGetSynchronizedAttacks(context, out attack))
                {
                    return true;
                }
            }

            attack = default;
            return false;
        }

        /// <summary>
        /// Adds the given sync and keeps asking the computers until none returns one. Unlike the
        /// round loop, this loop has no count limit.
        /// </summary>
        private void FillSynchronizedAttacks(SynchronizationContext context, SSyncAction firstSyncAttack)
        {
            do
            {
                context.AddSynchronizedAction(firstSyncAttack);
            }
            while (TryGetSynchronizedAttacks(context, out firstSyncAttack));
        }

        private void ComputeNextRound(List<SynchronizationContext> contexts, List<SynchronizationContext> nextContexts)
        {
            using var pool = PoolableList<AttackContext>.Pool();
            var attacks = pool.List;

            foreach (var context in contexts)
            {
                // attacks is cleared for each context, so only that context's attacks are
                // visited.
                attacks.Clear();
                attacks.AddRange(context.GetSynchronizedAttacks());

                foreach (var attack in attacks)
                {
                    // Each synced attack of the current round becomes a candidate trigger for the
                    // next round; only contexts that find a sync are kept.
                    var nextContext = CreateContext(attack, context);
                    if (TryGetSynchronizedAttacks(nextContext, out var firstSyncAttack))
                    {
                        FillSynchronizedAttacks(nextContext, firstSyncAttack);
                        nextContexts.Add(nextContext);
                    }
                }
            }
        }

        /// <summary>
        /// Syncs run strictly in list order, each finishing before the next starts. attackers
        /// collects the original attacker and every sync unit, skipping nulls and duplicates, so
        /// GermiStyle sees each participant once.
        /// </summary>
        private IEnumerator RunActions(AttackContext original, PoolableList<SSyncAction> syncs)
        {
            using (syncs)
            {
                using var pool = PoolableList<CharacterInstance>.Pool(out var attackers);
                attackers.AddNotNullNoDuplicate(original.Attacker);
                foreach (var sync in syncs.List)
                {
                    attackers.AddNotNullNoDuplicate(sync.Unit);
                    yield return RunSyncAction(sync);
                }

                yield return GermiStyle(attackers);
            }
        }

        private IEnumerator RunSyncAction(SSyncAction sync)
        {
            // The sync's weapon, if any, is equipped before its attack or special action runs.
            if (sync.WeaponInstance.IsNotNull()) _equip.Equip(sync.Unit, sync.WeaponInstance);
            // A sync without a special action is a plain synchronized attack.
            if (sync.SpecialAction == null) yield return RunSynchronizedAttack(sync.Attack);
            else
            {
                yield return RunSynchronizedSpecialAction(sync.Attack, sync.SpecialAction);
            }
        }

        private IEnumerator RunSynchronizedAttack(AttackContext attack)
        {
            // The text feedback runs alongside the fx and the attack, and is only awaited at the
            // end.
            WaitForRentetorCoroutine textFx = CoroutineHelper.StartCoroutine(CharacterFeedback.Feedback(_feedback, attack.Attacker));
            SynchronizationView.PlaySynchronization(attack);
            yield return PlayFx(attack);
            yield return PerformAttack(attack);
            yield return textFx;
        }

        /// <summary>
        /// Runs the special action as Prepare, Use, then the attack for Attack-type actions only,
        /// then CleanUp and CleanPrepare. It then counts one use of the mapped ability and tries to
        /// reveal the next room.
        /// </summary>
        private IEnumerator RunSynchronizedSpecialAction(AttackContext attack, SAContext saContext)
        {
            SynchronizationView.PlaySynchronization(attack);
            yield return PlayFx(attack);
            var unit = saContext.user;
            var action = saContext.selectedSpecialAction;

            unit.SetSpecialAction(action);
            yield return action.Prepare(saContext);
            yield return action.Use(saContext);
            // Marked as run before the attack or cleanup, right after Use completes.
            saContext.hasBeenRun = true;
            switch (action.Type)
            {
                case ESpecialActionType.Attack:
                    {
                        yield return PerformAttack(attack);
                        break;
                    }
                case ESpecialActionType.None:
                case ESpecialActionType.TargetCharacter:
                case ESpecialActionType.TargetVehicle:
                case ESpecialActionType.ChainedAttacks:
                    {
                        break;
                    }
            }

            yield return action.CleanUp(saContext);
            yield return action.CleanPrepare(saContext);
            // The use is counted only when the action maps to an ability in the table.
            if (_abilitySpecialActionsTable.TryGetFirstKey(action, out var ability))
            {
                _abilityUsesCountTable.IncrementUses(unit, ability);
            }

            yield return _flow.TryRevealNextRoom();
        }

        /// <summary>
        /// With at least one target, runs the attack and its post-processing, then desynchronizes
        /// the hit targets that have _desynchronization. With no target, shows the miss feedback at
        /// the pivot and triggers combustion when the attack has _combustionLv2.
        /// </summary>
        private IEnumerator PerformAttack(AttackContext attack)
        {
            if (attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.All) > 0)
            {
                yield return _manager.SafeAttack(attack);
                yield return _attackPostProcess.SafePostProcess(attack);
                using var pool = attack.PoolTargetsHit(out var targets);
                // The hit targets are narrowed to those with the desynchronization ability, then
                // turned into entities for Desynchronize.
                using var pool2 = TargetExtensions.PoolTargetsWithAbility(targets, _desynchronization, out var activeTargets);
                using var pool3 = TargetExtensions.PoolEntities(activeTargets, out var entities);
                SynchronizationHelper.Desynchronize(entities);
            }
            else
            {
                yield return CharacterFeedback.Feedback(_missFeedback, attack.Pivot.Position);
                if (attack.HasAbility(_combustionLv2))
                {
                    yield return _combustionPostProcessor.Combustion(attack);
                }
            }
        }

        private IEnumerator GermiStyle(List<CharacterInstance> attackers)
        {
            using var pool = PoolableList<CharacterInstance>.Pool(out var germis);
            using var pool2 = PoolableList<WaitForRentetorCoroutine>.Pool(out var textFxs);
            // Fills germis from attackers by the _germiStyle status; when that leaves nothing, no
            // status or feedback is applied at all.
            attackers.FillUnitsWithStatus(_germiStyle, germis);
            if (germis.IsNullOrEmpty()) yield break;
            foreach (var germi in germis)
            {
                germi.AddStatus(_germiStyle);
            }

            // Once any germi is present, every participant gets the chiropractics status and its
            // feedback, not only the germis.
            for (int i = 0; i < attackers.Count; i++)
            {
                CharacterInstance character = attackers[i];
                if (_chiropracticsStatus.IsNotNull())
                {
                    character.AddStatus(_chiropracticsStatus, true);
                }

                CoroutineHelper.StartAndAddRoutine(CharacterFeedback.FeedbackStatus(_chiropracticsFeedback, character, _chiropracticsStatus), textFxs);
            }

            // All feedback routines are started first and awaited together.
            yield return CoroutineHelper.WaitForRoutines(textFxs);
        }

        /// <summary>
        /// State for the new algorithm, exposed to the computers as ISynchronizationContext.
        /// original is the triggering attack; candidates are the party members not yet taking part;
        /// syncs are the results in order.
        /// </summary>
        public class ComputationContext : ISynchronizationContext
        {
            public AttackContext original;

            public List<CharacterInstance> candidates = new List<CharacterInstance>(10);

            public List<SSyncAction> syncs = new List<SSyncAction>(10);

            private int ComputedAttacks { get; set; }

            public bool AllowMiss { get; set; } = true;

            public AttackFactory factory;

            public bool sortedCandidates;

            /// <summary>
            /// Must be called before each computation. Existing Synchronization complementary
            /// attacks of the attack become leading syncs, and their units leave the candidates
            /// along with the original attacker.
            /// </summary>
            public void Reset(AttackContext attack, CharacterParty playerParty, AttackFactory attackFactory)
            {
                original = attack;
                factory = attackFactory;
                sortedCandidates = false;
                candidates.Synchronize(playerParty.Instances);
                candidates.Remove(attack.Attacker);
                syncs.Clear();
                foreach (var complementaryAttack in attack.ComplementaryAttacks)
                {
                    if (complementaryAttack.AttackType == EAttackType.Synchronization)
                    {
                        SSyncAction syncAction = new SSyncAction(null, complementaryAttack);
                        syncs.Add(syncAction);
                        candidates.Remove(syncAction.Unit);
                    }
                }
                ComputedAttacks = 0;
                AllowMiss = true;
            }

            /// <summary>
            /// Collects the original attack and every sync attack, skipping nulls and duplicates;
            /// the caller must dispose the returned pool.
            /// </summary>
            public PoolableList<AttackContext> PoolAttacks(out List<AttackContext> attacks)
            {
                var pool = PoolableList<AttackContext>.Pool(out attacks);
                attacks.AddNotNullNoDuplicate(original);
                foreach (var sync in syncs)
                {
                    attacks.AddNotNullNoDuplicate(sync.Attack);
                }
                return pool;
            }

            /// <summary>
            /// Builds the attack through the factory with this context, on the original attack's
            /// graph.
            /// </summary>
            public AttackContext CreateSynchronizedAttack(CharacterInstance attacker, Node origin, Node pivot, AttackRangeContext range = null)
            {
                ComputedAttacks++;
                return factory.CreateAttack(this, original.Graph, attacker, origin, pivot, range);
            }

            public IEnumerable<AttackContext> GetSynchronizedAttacks()
            {
                foreach (var sync in syncs)
                {
                    yield return sync.Attack;
                }
            }

            /// <summary>
            /// A sync without an attack is recorded, but is neither marked nor attached, and its
            /// unit stays a candidate. Otherwise the attack becomes a Synchronization complementary
            /// attack of the original, and its unit leaves the candidates.
            /// </summary>
            public void AddSynchronizedAction(SSyncAction sync)
            {
                syncs.Add(sync);
                if (sync.Attack == null) return;
                sync.Attack.AttackType = EAttackType.Synchronization;
                Attack.AddComplementaryAttack(sync.Attack);
                candidates.Remove(sync.Unit);
            }

            public AttackContext Attack => original;

            public TacticMapGraph Graph => original.Graph;
        }
    }
}
