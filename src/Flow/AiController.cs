/*
 * Runs the enemy turn as one coroutine. Activate starts MasterRoutine alongside a skip-time runner
 * that watches it. The routine waits, runs the boss turn start and an optional after-boss step,
 * then activates the enemy party one by one. If the mission is lost it stops early, then runs the
 * boss turn end and requests the next state. Each enemy's AI table decides whether it moves or
 * attacks first, and attacks go through a pre-process, the attack manager and a post-process.
 * Delayed hits stored in _delayedHits are announced during one activation and carried out when
 * their owner is activated again, even if the owner is dead by then.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.FSM;
using UnityEngine;
using Tick = Rentetor.Tools.Tick;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [AddComponentMenu("ValleLia/TacticMap/Controllers/AiController")]
    public class AiController : StateController
    {
        [Header("Flow")]
        [SerializeField] private TacticMapFlowManager _flow;

        [SerializeField] private MissionObjectiveEvaluator _objectiveEvaluator;

        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterParty _enemyParty;

        [SerializeField] private UnitsRangeCache _unitsRangeCache;

        [SerializeField] private SkipTime _skipTime;

        [SerializeField] private FlowPostProcess _afterBoss;

        [Header("AI Tables")]
        [SerializeField] private AbstractAiTable _aiTable;

        [SerializeField] private AbstractBossTable _bossTable;

        [Header("Attack")]
        [SerializeField] private AttackFactory _attackFactory;

        [SerializeField] private AttackManager _manager;
        [SerializeField] private AttackPostProcess _attackPreProcess;
        [SerializeField] private AttackPostProcess _attackPostProcess;
        [SerializeField] private DelayedHitsListValue _delayedHits;

        [SerializeField] private WeaponFxTable _fxTable;

        [Header("Path")]
        [SerializeField] private PathPostProcess _pathPreProcess;

        [SerializeField] private PathPostProcess _pathPostProcess;

        [Header("View")]
        [SerializeField] private TacticMapView _view;

        [SerializeField] private TacticMapCamera _camera;

        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;

        [Header("Misc Gameplay")]
        [SerializeField] private ProvocationPostProcessor _provocation;
        [SerializeField] private Status _mindControl;
        [SerializeField] private CharacterSheet _afterImage;
        [SerializeField] private Status _solidLight;
        [SerializeField] private LandMinePathPostProcessor _electricMinesProcessor;
        [SerializeField] private Status _reserve;

        private TacticMapGraph TacticMap => _flow.TacticMap;

        /// <summary>
        /// Handle to the running MasterRoutine. The skip-time runner watches it, and Deactivate
        /// stops it.
        /// </summary>
        private WaitForRentetorCoroutine _routine;

        public TacticMapCamera Camera => _camera;

        /// <summary>
        /// Both FocusBoss overloads move the camera at once and return a half-second wait, which
        /// the caller yields to let the camera settle.
        /// </summary>
        public IEnumerator FocusBoss(CharacterInstance boss)
        {
            _camera.FocusEnemy(boss);
            return Wait(0.5f);
        }

        public IEnumerator FocusBoss(BossInstance boss)
        {
            _camera.FocusBoss(boss);
            return Wait(0.5f);
        }

        /// <summary>
        /// The context comes from a static pool, so the caller owns it and must dispose it, as
        /// ActivateEnemy does with using. The provoker is assigned only when the enemy is currently
        /// provoked. Teams are set up according to mind control.
        /// </summary>
        public AiExecutionContext GetExecutionContext(CharacterInstance enemy)
        {
            AiExecutionContext context = StaticPooler<AiExecutionContext>.Get();
            context.agent = enemy;
            context.tacticMap = TacticMap;
            context.playerParty = _playerParty;
            context.enemyParty = _enemyParty;
            context.afterImageSheet = _afterImage;
            context.solidLight = _solidLight;

            if (_provocation.IsProvoked(enemy, out CharacterInstance provoker))
            {
                context.provoker = provoker;
            }

            SetContextTeams(context);

            return context;
        }

        public IEnumerator AnnounceDelayedHit(TacticMapGraph tacticMap, DelayedHit hit)
        {
            return DelayedHitsExtensions.AnnounceDelayedHit(_delayedHits, hit);
        }

        public IEnumerator AnnounceDelayedHits(TacticMapGraph tacticMap, List<DelayedHit> hits)
        {
            return _delayedHits.AnnounceDelayedHits(hits);
        }

        protected override void Activate()
        {
            Debug.Log("AI");
            // StartAndWait returns a handle that can be yielded on. The skip-time runner started
            // below receives this handle, so it runs alongside the routine it watches.
            _routine = CoroutineHelper.StartAndWait(MasterRoutine());
            _view.ClearAll();

            CoroutineHelper.Start(_skipTime.Run(_routine));
        }

        protected override void CleanUp()
        {
            _routine = null;

            _view.Clear();
        }

        protected override void Deactivate()
        {
            // Stops the turn routine only if it is still running. The handle itself is dropped
            // later in CleanUp.
            CoroutineHelper.SafeStopIfRunning(_routine);
        }

        private void Exit()
        {
            TryRequestNextState();
        }

        private IEnumerator AutomaticExit()
        {
            yield return Wait(2);
            TryRequestNextState();
        }

        private IEnumerator MasterRoutine()
        {
            yield return Wait(1);

            yield return TryBoss(true);

            if (_afterBoss.IsNotNull())
            {
                yield return _afterBoss.PostProcess();
            }

            // Enemies are activated in the order of the pooled list built from the party. The list
            // is returned to the pool when the loop ends or breaks.
            using (PoolableList<CharacterInstance> instances = PoolableList<CharacterInstance>.Pool(_enemyParty.AllInstances))
            {
                foreach (CharacterInstance enemy in instances.List)
                {
                    // The postfix labels the pooled attack and path context logs, so entries can
                    // be traced to this enemy's activation.
                    string charPostfix = enemy.UniqueId + " AI";
                    using (LogPooler.Get(StaticPooler<AttackContext>.Pool, charPostfix))
                    using (LogPooler.Get(StaticPooler<PathContext>.Pool, charPostfix))
                    using (EnemyGroupSpawnScope.Pool(_enemyParty))
                    {
                        yield return ActivateEnemy(enemy);
                    }

                    // A defeat stops the remaining enemies from acting, but the boss turn end
                    // below still runs.
                    if (_objectiveEvaluator.GetMissionStatus() == EMissionStatus.Defeat)
                    {
                        break;
                    }
                }
            }

            yield return TryBoss(false);

            yield return Wait(1);
            TryRequestNextState();
        }

        private IEnumerator TryBoss(bool turnStart)
        {
            // The boss acts only when it exists, is alive and has a sheet; otherwise this
            // coroutine ends at once.
            if (TacticMap.Boss.IsNotNull() && TacticMap.Boss.Alive && TacticMap.Boss.Sheet.IsNotNull())
            {
                string charPostfix = TacticMap.Boss.name + " Boss";
                using (LogPooler.Get(StaticPooler<AttackContext>.Pool, charPostfix))
                using (LogPooler.Get(StaticPooler<PathContext>.Pool, charPostfix))
                {
                    if (turnStart)
                    {
                        yield return _bossTable.TurnStart(this, TacticMap, TacticMap.Boss);
                    }
                    else
                    {
                        yield return _bossTable.TurnEnd(this, TacticMap, TacticMap.Boss);
                    }
                }
            }
        }

        private IEnumerator ActivateEnemy(CharacterInstance enemy)
        {
            // Bosses are driven by TryBoss through the boss table, so they are skipped in the
            // regular enemy loop.
            if (_bossTable.IsBoss(enemy)) yield break;

            // Characters with the reserve status take no action at all, not even pending delayed
            // hits.
            if (enemy.HasStatus(_reserve)) yield break;
            if (!enemy.Alive)
            {   //If dead, still perform any pending delayed hits of this character.
                if (_delayedHits.HasEntry(enemy))
                {
                    yield return PerformDelayedHits(enemy);
                }

                yield break;
            }
            Debug.Log("AI Activate " + enemy.name);
            // Stepping on or triggering an electric mine can kill the enemy before it acts, hence
            // the alive check right after.
            yield return _electricMinesProcessor.TryActivate(enemy);
            if (!enemy.Alive)
            {   //Ensure the character is still alive in case of Electric Mine activation.
                yield break;
            }

            using (AiExecutionContext context = GetExecutionContext(enemy))
            {
                yield return _aiTable.BeforeMove(context);

                // The table chooses the order. Attack-first enemies attack from their current tile
                // and then move.
                if (_aiTable.AttacksBeforeMoving(enemy))
                {
                    yield return Attack(context);
                    yield return Move(context);
                }
                else
                {
                    yield return Move(context);
                    yield return Attack(context);
                }

                // The table's turn end runs only for survivors. The weapon reset to slot 0 and the
                // table cleanup run either way, before the context is disposed.
                if (enemy.Alive)
                {
                    yield return _aiTable.TurnEnd(context);
                }

                enemy.EquipWeapon(0);
                _aiTable.Clear(context);
            }
        }

        private void SetContextTeams(AiExecutionContext context)
        {
            // A mind-controlled agent gets swapped teams. This is recomputed before each move and
            // each attack, because statuses can change mid-turn.
            bool isMindControlled = context.agent.HasStatus(_mindControl);
            context.SetupTeams(isMindControlled, _playerParty, _enemyParty);
        }

        private IEnumerator Move(AiExecutionContext context)
        {
            SetContextTeams(context);
            
            // When the agent cannot move, no range cache or path is computed.
            if(context.CanMove() == false)
            {
                yield break;
            }

            //First compute move only cache for "CanMove" tile move cost evaluation.
            yield return _unitsRangeCache.ComputeCacheMoveOnly(context.agent);

            yield return _aiTable?.ComputePath(context);

            // The path is trimmed before it is validated, so CanPerformComputedPath checks the
            // shortened path.
            context.path?.Trim();

            // A path that will not be walked goes back to the pool here. A walked path is freed
            // inside PerformMove.
            if (context.CanPerformComputedPath())
            {
                yield return PerformMove(context.agent, context.path);
            }
            else
            {
                StaticPooler.Free(context.path);
            }
        }

        private IEnumerator Attack(AiExecutionContext context)
        {
            SetContextTeams(context);
            // Pending delayed hits are resolved before anything else. The table then decides
            // whether a normal attack may follow in the same activation.
            if (_delayedHits.HasEntry(context.agent))
            {
                yield return PerformDelayedHits(context.agent);
                if (_aiTable.AttackAfterDelayedHit(context.agent) == false)
                {
                    yield break;
                }
            }

            // The agent can die during earlier steps, such as its move or its own delayed hits, so
            // a dead agent stops here.
            if(context.agent.Alive == false)
            {
                yield break;
            }

            using (PoolableList<DelayedHit>.Pool())
            {
                // When the table sets up new delayed hits, they are announced and this activation
                // makes no other attack.
                if (_aiTable.TryGetDelayedHits(context))
                {
                    yield return PrepareDelayedHits(context);
                    yield break;
                }
            }

            // A special action takes priority. A regular attack is computed only when there is
            // none and the context allows attacking.
            if (_aiTable.TryGetSpecialAction(context))
            {
                yield return PerformSpecialAction(context.agent, context.specialActionContext);
            }
            else if (context.CanAttack())
            {
                yield return _aiTable?.ComputeAttack(context);

                yield return PerformAttack(context.agent, context.attack);
            }
        }
        /// <summary>
        /// Plays the firing animation and sound for new delayed hits, then announces them. The
        /// direction comes from the first hit, so at least one hit is required. The sound values
        /// are copied out before config.Free, so the delayed impact sound never reads the freed
        /// config. The impact sound plays framesBeforeFire frames after the fire sound.
        /// </summary>
        private IEnumerator PrepareDelayedHits(AiExecutionContext context)
        {
            yield return Focus(context.agent);

            EDirection direction = context.delayedHits[0].direction;
            if (_fxTable.TryGetProjectileConfig(context.agent.EquippedWeapon.Sheet, direction, out PoolableProjectileConfig config, context.agent.Sheet))
            {
                var impactSfx = config.projectileSfx;
                var startSfx = config.fireSfx;
                var frames = config.framesBeforeFire;
                config.Free();
                _audioPlayer.Play(startSfx);
                CoroutineHelper.Start(
                    Tick.WaitForFrames(frames)
                        .Append(() => _audioPlayer.Play(impactSfx, context.agent.transform))
                );
            }
                
            yield return context.agent.View.Attack(direction);
            yield return AnnounceDelayedHits(context.tacticMap, context.delayedHits);
        }

        private IEnumerator PerformMove(CharacterInstance enemy, PathContext path)
        {
            // The pooled path is freed only inside this branch. In order, the camera focuses, the
            // pre-process runs, the enemy walks and the post-process runs.
            if (enemy.CanWalk(path))
            {
                yield return path.Focus();

                yield return _pathPreProcess.PostProcess(path);

                yield return enemy.SetPath(path);

                yield return _pathPostProcess.PostProcess(path);

                StaticPooler.Free(path);
            }
        }

        /// <summary>
        /// Resolves an enemy's pending delayed hits in two passes. Hits with no targets are started
        /// at once as dummy delayed attacks, removed, and awaited together. Hits with targets are
        /// then played one after another. The context built in the first pass for a targeted hit is
        /// used only for counting its targets; a fresh one is built to perform it. Every context
        /// ends up in attacks and is freed at the end.
        /// </summary>
        private IEnumerator PerformDelayedHits(CharacterInstance enemy)
        {
            using (PoolableList<AttackContext>.Pool(out List<AttackContext> attacks))
            using (PoolableList<DelayedHit>.Pool(out List<DelayedHit> hits))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> batches))
            using (PoolableList<DelayedHit>.Pool(out List<DelayedHit> hitsWithTargets))
            {
                _delayedHits.FillHits(enemy, hits);

                foreach (DelayedHit hit in hits)
                {
                    AttackContext attack = _attackFactory.CreateAttack(TacticMap, enemy, hit.origin, hit.pivot);
                    attacks.Add(attack);
                    // Counts targets with the All filter, which is broader than the ActualOnly
                    // filter PerformAttack checks. A hit with no target at all can play
                    // concurrently without affecting anyone.
                    if (attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.All) > 0)
                    {
                        hitsWithTargets.Add(hit);
                    }
                    else
                    {
                        attack.SetIsDummy(true);
                        attack.SetIsDelayed(true);
                        WaitForRentetorCoroutine batch = CoroutineHelper.StartCoroutine(PerformAttack(enemy, attack));
                        batches.Add(batch);
                        _delayedHits.Remove(hit);
                    }
                }

                yield return CoroutineHelper.WaitForRoutines(batches);

                foreach (DelayedHit hit in hitsWithTargets)
                {
                    AttackContext attack = _attackFactory.CreateAttack(TacticMap, enemy, hit.origin, hit.pivot);
                    attacks.Add(attack);
                    attack.SetIsDummy(true);
                    attack.SetIsDelayed(true);
                    yield return PerformAttack(enemy, attack);
                    _delayedHits.Remove(hit);
                }

                // Clears any remaining entries for this enemy after the per-hit removals, so none
                // carry over to the next turn.
                _delayedHits.ClearHits(enemy);

                attacks.FreeAndClear();
                _view.Clear();
            }
        }

        private IEnumerator PerformSpecialAction(CharacterInstance enemy, SAContext saContext)
        {
            // Nothing runs unless the context belongs to this enemy, has a map and a selected
            // action, and was validated.
            if (saContext == null ||
                saContext.user != enemy ||
                saContext.tacticMap == null ||
                saContext.selectedSpecialAction == null ||
                saContext.validated == false)
            {
                yield break;
            }

            SpecialActionProxy action = saContext.selectedSpecialAction;
            // The second argument is passed as false both here and when clearing below; the inline
            // comments give the purpose of these calls.
            enemy.SetSpecialAction(action, false); //update characterInstance & UI

            yield return action.Prepare(saContext);
            yield return action.Use(saContext);
            saContext.hasBeenRun = true;

            // Only Attack-type special actions trigger a follow-up attack, aimed at the context's
            // target node. Other types finish after Use.
            switch (action.Type)
            {
                case ESpecialActionType.Attack:
                    {
                        AttackContext attack = TacticMap.GetAttack(enemy, saContext.targetNode, _attackFactory);
                        yield return PerformAttack(enemy, attack);
                        break;
                    }
            }

            // Cleanup undoes the Use step first and then the Prepare step, the reverse of the
            // setup order. The special action is cleared last.
            yield return action.CleanUp(saContext);
            yield return action.CleanPrepare(saContext);
            enemy.SetSpecialAction(null, false); //update characterInstance & UI
        }

        /// <summary>
        /// An attack runs only if the enemy may attack. It also needs actual targets, unless it is
        /// a dummy, which lets delayed hits without targets still play. For attack-first agents the
        /// cost is set to zero.
        /// </summary>
        private IEnumerator PerformAttack(CharacterInstance enemy, AttackContext attack)
        {
            if (enemy.CanAttack(attack).Not())
            {
                yield break;
            }
            
            if (attack != null)
            {
                if (attack.TargetsContext.GetTargetsCount(TargetsContext.ETargetFilter.ActualOnly) > 0 || attack.IsDummy)
                {
                    if (enemy.CanAttack(attack))
                    {
                        if (_aiTable.AttacksBeforeMoving(enemy))
                        {
                            attack.SetCost(0);
                        }

                        // Delayed hits focus the camera on their pivot node, and other attacks
                        // focus on the attacker.
                        if (attack.IsDelayedHit)
                        {
                            yield return Focus(attack.Pivot);
                        }
                        else
                        {
                            yield return Focus(enemy);
                        }

                        // Delayed hits skip the extend reset and the pre-process. Only fresh
                        // attacks go through them.
                        if (attack.IsDelayedHit == false)
                        {
                            attack.ClearExtends();
                            yield return _attackPreProcess.PostProcess(attack);
                        }
                        
                        // An attack already marked as executed does not go through the manager or
                        // the post-process again.
                        if(attack.HasBeenExecuted == false)
                        {
                            yield return _manager.Attack(attack);
                            yield return _attackPostProcess.PostProcess(attack);
                        }
                    }
                }
            }
        }

        private IEnumerator Wait(float delay)
        {
            yield return new RentetorWaitForSeconds(delay);
        }

        private IEnumerator Focus(CharacterInstance enemy)
        {
            _camera.FocusEnemy(enemy);
            yield return Wait(0.5f);
        }

        /// <summary>
        /// Unlike the character overload, this waits for the camera's focus coroutine to finish
        /// before the extra half second.
        /// </summary>
        private IEnumerator Focus(Node node)
        {
            yield return _camera.FocusNode(node);
            yield return Wait(0.5f);
        }
    }
}
