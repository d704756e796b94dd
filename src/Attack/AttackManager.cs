/*
 * Runs an attack as a chain of coroutines. It pre-processes and previews, focuses the camera, runs
 * the vehicle hook, plays the main attack and then any extra attacks, and finally consumes the
 * cost and post-processes. Each played attack reads the weapon's projectile config from the fx
 * table and paces its hits across the attack animation in groups of projectilesPerLoop. For each
 * hit it fires the weapon, applies damage and plays sounds. After the projectile lands it shakes
 * the camera, spawns ground impact sprites and plays the per-target hit reactions. The applyDamage
 * flag runs through every step, so visual-only attacks reuse the same path without damage, logs,
 * camera travelling, camera shake, ground impacts or fire-timed sounds. Hit listeners live in one
 * static delegate shared by every instance.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Audio;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Extensions;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "AttackManager",
        menuName = "ValleLia/TacticMap/Attack/AttackManager")]
    public class AttackManager : RentetorScriptableObject
    {
        /// <summary>
        /// Seconds a spawned ground impact stays fully visible before WaitAndFadeout starts fading
        /// it.
        /// </summary>
        [SerializeField]
        private float _timeBeforeImpactFade = 5f;

        /// <summary>
        /// Seconds the ground impact alpha takes to go to zero before the object is deactivated.
        /// </summary>
        [SerializeField]
        private float _impactFadeDuration = 5f;

        [SerializeField]
        private ApplyDamage _applyDamage;

        [SerializeField]
        private WeaponFxTable _fxTable;

        [SerializeField]
        private AudioConfig _audioConfig;

        [SerializeField]
        private AttackDamagePreview _damagePreview;

        [SerializeField]
        private AttackAnimationOverrideContext _overrideAnimReference;

        /// <summary>
        /// Prefab instantiated once per impacted node by SpawnGroundImpacts. Its root must carry a
        /// GroundImpactView component.
        /// </summary>
        [SerializeField]
        private AssetReferenceGameObject _groundImpactPrefabRef;

        [SerializeField]
        private GroundSurfaceCache _groundSurfaceCache;

        [SerializeField]
        private List<WeaponSystem> _targetBarycentreSystems;

        /// <summary>
        /// When the attack has this ability and the hit has targets, projectiles aim at the first
        /// target rather than the pivot.
        /// </summary>
        [SerializeField]
        private Ability _physicalAmmo;

        /// <summary>
        /// When the attack has this ability, projectiles aim at the far end of the range, and Hit
        /// applies damage without waiting for the fire coroutine to end.
        /// </summary>
        [SerializeField]
        private Ability _laserAmmo;

        /// <summary>
        /// Static, so listeners registered through any instance hear hits from every AttackManager.
        /// It is invoked once per hit in OnProjectileHit.
        /// </summary>
        private static System.Action<HitContext> _onHit;

        /// <summary>
        /// Removing first makes the call idempotent: toggling on twice leaves a single
        /// subscription. Toggling off removes it, and removing an absent delegate does nothing.
        /// </summary>
        public static void ListenOnHit(System.Action<HitContext> callback, bool toggle)
        {
            _onHit -= callback;
            if (toggle) _onHit += callback;
        }

        /// <summary>
        /// Order matters. The preview is fed before pre-processing, the camera is prepared before
        /// any animation, and all extra attacks finish before attack points are spent. The attack
        /// is marked executed before post-processing runs.
        /// </summary>
        public IEnumerator Attack(AttackContext attack)
        {
            yield return AttackPreProcess(attack);
            yield return AttackFocus.PrepareAttack(attack);
            SynchronizationView.TryAnticipateSynchronization(attack);

            Debug.Log($"<color=red>{attack.Attacker.name} attacks</color>", attack.Attacker.gameObject);
            yield return PlayBeforeAttack(attack);
            yield return PlayAttack(attack, true);

            // The extra attack list comes from a pool that is returned when the block ends, so it
            // must not be kept past the loop.
            using (attack.PoolExtraAttacks(out List<AttackContext> extraAttacks))
            {
                foreach (AttackContext extraAttack in extraAttacks)
                {
                    yield return PlayAttack(extraAttack, true);
                }
            }

            attack.Attacker.ConsumeAttackPoints(attack.Cost);
            attack.SetExecuted();
            AttackPostProcess(attack);
        }

        //Attack to send for fake attacks.
        public IEnumerator AttackVisualOnly(AttackContext attack)
        {
            yield return PlayAttack(attack, false);
        }

        public IEnumerator SafeAttack(AttackContext attack)
        {
            yield return Attack(attack);
        }

        private IEnumerator PlayBeforeAttack(AttackContext attack)
        {
            if (attack.Attacker.Vehicle != null)
            {
                yield return attack.Attacker.Vehicle.BeforeAttack(attack);
            }
        }

        /// <summary>
        /// The routines list gathers coroutines started in the background: tiling fx, camera
        /// travelling and every Hit. The final wait keeps this attack from ending until they all
        /// finish, and only then is the pooled list released.
        /// </summary>
        private IEnumerator PlayAttack(AttackContext attack, bool applyDamage)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                yield return PrepareAttack(attack, routines);
                float animDuration = GetAttackDuration(attack);
                PrepareProjectiles(attack, routines, applyDamage, out int projectilesPerLoop,
                    out int framesBeforeFire, out AudioEvent attackSfx);
                // The fire sound plays once per played attack at the origin. attackSfx stays null
                // when there is no weapon or config.
                _audioConfig.player.SafePlay(attackSfx, attack.Origin.ElevatedPosition);

                yield return
                    PlayProjectiles(attack, projectilesPerLoop, framesBeforeFire, animDuration, routines, applyDamage);
                yield return attack.Attacker.View.AfterAttack();
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        private IEnumerator PrepareAttack(AttackContext attack, List<WaitForRentetorCoroutine> routines)
        {
            // The preparation pose and tiling fx play only when the attack starts from the
            // attacker's own node and asks for an animation.
            if (attack.Origin == attack.Attacker.CurrentNode && attack.PlayAnim)
            {
                yield return attack.Attacker.View.PrepareAttack(attack.Direction);
                routines.StartAndAddRoutine(ProjectilePlayer.PlayTilingFx(attack));
            }
        }

        /// <summary>
        /// Gets the time over which PlayProjectiles spreads the shots. With the override animation,
        /// the full override length is used. Otherwise the projectile's pre-fire and post-loop
        /// frames are taken off the attack animation, with a floor of zero. Example: with a frame
        /// duration of 0.05 s, 4 frames before fire plus 6 after the loop take 0.5 s, so a 1.2 s
        /// animation yields 0.7 s.
        /// </summary>
        private float GetAttackDuration(AttackContext attack)
        {
            CharacterInstance attacker = attack.Attacker;
            float animDuration;
            if (_overrideAnimReference.IsNotNull() && _overrideAnimReference.Matches(attacker))
            {
                animDuration = attacker.View.GetAnimationDuration(_overrideAnimReference.OverridenAnimation,
                    attack.Direction);
            }
            else
            {
                animDuration = attacker.View.GetAttackDuration(attack.Direction);
                PoolableProjectileConfig config;
                if (attack.Weapon.IsNotNull() && _fxTable.TryGetProjectileConfig(attack.Weapon.Sheet, attack.Direction,
                        out config, attacker.Sheet))
                {
                    // The config is pooled, and disposing it at the end of the block hands it
                    // back.
                    using (config)
                    {
                        float projectileFramesInAnim = (config.framesAfterAttackLoop + config.framesBeforeFire) *
                                                       Tick.FrameDuration;
                        animDuration -= projectileFramesInAnim;
                        animDuration = Mathf.Max(0, animDuration);
                    }
                }
            }

            return animDuration;
        }

        /// <summary>
        /// Plays the override animation when it matches the attacker. Otherwise it plays the
        /// directional attack inside a weapon scope that is disposed once the animation ends.
        /// </summary>
        private IEnumerator AttackAnim(AttackContext attack)
        {
            CharacterInstance attacker = attack.Attacker;
            if (_overrideAnimReference.IsNotNull() && _overrideAnimReference.Matches(attacker))
            {
                yield return attacker.View.PlayAnimRoutine(
                    _overrideAnimReference.OverridenAnimation, attack.Direction);
            }
            else
            {
                using (OverrideWeaponScope.Pool(attacker, attack.Weapon))
                {
                    yield return attacker.View.Attack(attack.Direction);
                }
            }
        }

        /// <summary>
        /// Sequence per hit: build the projectile, arm the impact sound, wait framesBeforeFire
        /// frames and start the fire. Damage lands after the fire coroutine ends, except with laser
        /// ammo, where it lands as soon as firing starts. Per-target sounds and, unless NoHitAnim
        /// is set, the projectile hit reactions follow. Without a weapon, only the damage step
        /// runs.
        /// </summary>
        private IEnumerator Hit(AttackContext attack, HitContext hit, bool applyDamage, int framesBeforeFire)
        {
            if (applyDamage) Debug.Log($"<color=red>{attack.Attacker.name}</color> FIRE", this);
            bool hasWeapon = attack.Weapon.IsNotNull();
            if (hasWeapon)
            {
                SProjectile projectile = GetProjectileConfig(attack, hit, applyDamage);
                HitAudio(attack, applyDamage, out AudioEvent impactSFX);
                yield return Tick.WaitForFrames(framesBeforeFire);

                // The same frame count paces the delayed attack sound in HitAudio, which keeps the
                // two in step.
                var fire = CoroutineHelper.StartCoroutine(attack.Weapon.Fire(projectile));
                if (!attack.HasAbility(_laserAmmo)) yield return fire;
                HitSFX(attack, hit, impactSFX, projectile);
            }

            TakeDamage(hit, applyDamage);

            if (hasWeapon)
            {
                HitTargetSFX(attack, hit);
            }

            if (hasWeapon && !attack.NoHitAnim)
            {
                yield return OnProjectileHit(attack, hit, applyDamage);
            }
        }

        /// <summary>
        /// Visual-only hits skip damage entirely. Otherwise each entry in hit.Damages is applied
        /// once.
        /// </summary>
        private void TakeDamage(HitContext hit, bool applyDamage)
        {
            if (applyDamage)
            {
                foreach (DamageContext damage in hit.Damages.Values)
                {
                    _applyDamage.TakeDamage(damage);
                }
            }
        }

        private IEnumerator AttackPreProcess(AttackContext attack)
        {
            // Extends are cleared before the preview reads the attack, so stale data from a
            // previous run is not previewed.
            attack.ClearExtends();
            UpdatePreview(attack);
            yield return attack.PerformPreProcess();
        }

        private void AttackPostProcess(AttackContext attack)
        {
            attack.PostProcess();

            // Every target the context reports as destroyed gets its AfterAttack hook before the
            // attacker's own hooks run.
            using (TargetList list = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.ActualOnly))
            {
                attack.TargetsContext.FillTargets(list, TargetsContext.ETargetFilter.Destroyed);
                foreach (Target destroyed in list)
                {
                    destroyed.AfterAttack(attack);
                }
            }

            // The preview is cleared before the attacker and vehicle hooks, and the attacker's
            // update callback is raised last.
            ClearPreview();
            CharacterInstance attacker = attack.Attacker;
            attacker.AfterAttack(attack);
            if (attacker.Vehicle != null)
                attacker.Vehicle.AfterAttack(attack);
            attacker.CallUpdateCallback();
        }

        private void UpdatePreview(AttackContext attack)
        {
            _damagePreview.BeforePerformAttack(attack);
        }

        private void ClearPreview()
        {
            _damagePreview.ClearPerformedAttack();
        }

        /// <summary>
        /// Does nothing if the config has no valid centre impact. Otherwise it walks the area nodes
        /// and spawns an impact for each one GetImpact accepts. Each instantiation and sprite load
        /// is awaited before the next node, so impacts appear one after another. Fades run in the
        /// background.
        /// </summary>
        private IEnumerator SpawnGroundImpacts(AttackContext attack, PoolableProjectileConfig config)
        {
            if (!config.groundImpactCenterRef.RuntimeKeyIsValid()) yield break;
            Node pivot = attack.Pivot;
            foreach (Node n in attack.AoeContext.Nodes)
            {
                if (GetImpact(n, pivot, config, out AssetReferenceAtlasedSprite impact, out bool flipX,
                        out bool flipY, out string sortingLayer, out int sortingOrder))
                {
                    TacticMapRoom room = attack.Graph.GetNodeRoom(n);
                    // A node outside any room is parented to the first revealed room, so at least
                    // one room must be revealed.
                    if (room.IsNull()) room = attack.Graph.TilemapGraph.RoomsContext.RevealedRooms[0];

                    AsyncOperationHandle<GameObject> groundImpactPrefabInstantiateOperation =
                        _groundImpactPrefabRef.InstantiateAsync(room.transform);
                    yield return groundImpactPrefabInstantiateOperation;

                    GroundImpactView instance =
                        groundImpactPrefabInstantiateOperation.Result.GetComponent<GroundImpactView>();
                    instance.SetPrefabInstantiateOperation(groundImpactPrefabInstantiateOperation);
                    instance.transform.position = n.ElevatedPosition;
                    instance.SpriteRenderer.flipX = flipX;
                    instance.SpriteRenderer.flipY = flipY;
                    yield return instance.LoadSprite(impact);

                    // Sorting is applied only after the sprite has loaded.
                    instance.SpriteRenderer.sortingLayerName = sortingLayer;
                    instance.SpriteRenderer.sortingOrder = sortingOrder;

                    // Not awaited, so spawning the next node's impact does not wait for this fade.
                    CoroutineHelper.StartCoroutine(WaitAndFadeout(instance.SpriteRenderer));
                }
            }
        }

        /// <summary>
        /// Chooses the sprite and flips for one node of a fixed pattern around the pivot. The pivot
        /// gets the centre piece, distance-1 nodes get the directional piece, and distance-2 nodes
        /// get a piece only when not aligned with the pivot. Every other node returns false and
        /// gets no impact.
        /// </summary>
        private bool GetImpact(Node n, Node pivot, PoolableProjectileConfig config,
            out AssetReferenceAtlasedSprite impact, out bool flipX, out bool flipY,
            out string sortingLayer, out int sortingOrder)
        {
            impact = null;
            flipX = false;
            flipY = false;
            sortingOrder = 0;
            sortingLayer = "Default";
            int distance = n.Distance(pivot);
            bool alligned = n.IsAligned(pivot);
            // Anything beyond distance 2, and distance-2 nodes in line with the pivot, are
            // rejected before any sprite is chosen.
            if (distance > 2 || (distance == 2 & alligned)) return false;
            if (n == pivot)
            {
                impact = config.groundImpactCenterRef;
            }
            else if (n.Distance(pivot) == 1)
            {
                EDirection direction = n.DirectionFrom(pivot);
                // One directional sprite covers all neighbours: it is flipped vertically for
                // back-facing directions and horizontally as the character view flips that
                // direction.
                flipY = !CharacterInstanceView.IsFront(direction);
                flipX = CharacterInstanceView.GetFlip(direction);
                impact = config.groundImpactDRef;
            }
            else if (n.Distance(pivot) == 2)
            {
                // Two sprites serve four quadrants. Greater x and greater y use V flipped on Y,
                // greater x only uses H flipped on X, greater y only uses unflipped H, and neither
                // uses unflipped V. Example: pivot (3,3) and node (4,2) give H flipped on X.
                Vector3Int nCoordinate = n.Coordinates;
                Vector3Int pivotCoordinate = pivot.Coordinates;
                if (nCoordinate.x > pivotCoordinate.x)
                {
                    if (nCoordinate.y > pivotCoordinate.y)
                    {
                        impact = config.groundImpactVRef;
                        flipY = true;
                    }
                    else
                    {
                        impact = config.groundImpactHRef;
                        flipX = true;
                    }
                }
                else
                {
                    if (nCoordinate.y > pivotCoordinate.y)
                    {
                        impact = config.groundImpactHRef;
                    }
                    else
                    {
                        impact = config.groundImpactVRef;
                    }
                }
            }

            // A surface entry for the node overrides the default layer and order of zero.
            if (_groundSurfaceCache.TryGetSurfaceSorting(n, out string forcedSortingLayer, out int forcedSortingOrder))
            {
                sortingLayer = forcedSortingLayer;
                sortingOrder = forcedSortingOrder;
            }

            // Also returns false when the config lacks the chosen sprite, so that node is skipped.
            return impact != null;
        }

        private IEnumerator WaitAndFadeout(SpriteRenderer groundImpact)
        {
            yield return new RentetorWaitForSeconds(_timeBeforeImpactFade);
            yield return groundImpact.LerpAlpha(0, _impactFadeDuration);
            // The object is deactivated after fading, not destroyed.
            groundImpact.SafeSetGameobjectActive(false);
        }

        /// <summary>
        /// Falls back to one projectile per loop, no fire delay and no sound when there is no
        /// weapon or config. projectilesPerLoop is clamped to at least 1 so the pacing division
        /// stays finite and the hit loop always advances. Camera travelling runs only for real
        /// attacks. The pooled config is freed before returning, and only the copied values are
        /// kept.
        /// </summary>
        private void PrepareProjectiles(AttackContext attack, List<WaitForRentetorCoroutine> routines, bool applyDamage,
            out int projectilesPerLoop, out int framesBeforeFire, out AudioEvent attackSfx)
        {
            projectilesPerLoop = 1;
            framesBeforeFire = 0;
            attackSfx = null;
            if (attack.Weapon.IsNotNull() &&
                _fxTable.TryGetProjectileConfig(attack.Weapon.Sheet, attack.Direction, out PoolableProjectileConfig fx,
                    attack.Attacker.Sheet))
            {
                projectilesPerLoop = Mathf.Max(1, fx.projectilesPerLoop);
                framesBeforeFire = fx.framesBeforeFire;
                attackSfx = fx.fireSfx;
                if (applyDamage)
                {
                    routines.StartAndAddRoutine(AttackFocus.PlayProjectileCameraTravelling(attack, fx));
                }

                fx.Free();
            }
        }

        /// <summary>
        /// Walks the hits in groups of projectilesPerLoop. Each group replays the attack fx, attack
        /// sound and, when allowed, the animation, then starts one Hit per shot, spaced by
        /// animDuration divided by projectilesPerLoop. Example: 5 hits, 2 per loop, 0.6 s gives
        /// groups starting at hits 0, 2 and 4, with shots 0.3 s apart, and the last group fires a
        /// single shot.
        /// </summary>
        private IEnumerator PlayProjectiles(AttackContext attack, int projectilesPerLoop, int framesBeforeFire,
            float animDuration, List<WaitForRentetorCoroutine> routines, bool applyDamage)
        {
            List<HitContext> hits = attack.Hits;
            for (int i = 0, hitCount = hits.Count; i < hitCount;)
            {
                bool playAnim = attack.PlayAnim;
                // With one projectile per loop, a hit fired from a node other than the attack
                // origin skips the animation.
                if (playAnim && projectilesPerLoop == 1 && hits[i].Origin != attack.Origin) playAnim = false;
                if (attack.AttackFx != null) attack.Attacker.FxOverlay(attack.AttackFx);
                _audioConfig.player.SafePlay(attack.Sfx, attack.Attacker.transform);
                // anim is null when no animation plays, and yielding null waits one frame.
                WaitForRentetorCoroutine anim = playAnim ? CoroutineHelper.StartCoroutine(AttackAnim(attack)) : null;

                // Caps the last group at the hits that remain.
                int projectilesInThisLoop = Mathf.Min(hitCount - i, projectilesPerLoop);
                for (int j = 0; j < projectilesInThisLoop; j++)
                {
                    HitContext hit = hits[i + j];
                    routines.StartAndAddRoutine(Hit(attack, hit, applyDamage, framesBeforeFire));
                    yield return new RentetorWaitForSeconds(animDuration / projectilesPerLoop);
                }

                yield return anim;
                // Adding the full group size can overshoot hitCount on the last group, and that
                // ends the loop.
                i += projectilesPerLoop;
            }
        }

        /// <summary>
        /// Direction and start point come from the hit, the aim point from GetTarget, and ammo use
        /// from the hit's ConsumeAmmo flag.
        /// </summary>
        private SProjectile GetProjectileConfig(AttackContext attack, HitContext hit, bool applyDamage)
        {
            EDirection direction = hit.Direction;
            Vector3 origin = hit.Origin.ElevatedPosition;
            Vector3 target = GetTarget(attack, hit);
            return new SProjectile
            {
                sheet = attack.Weapon.Sheet, direction = direction, origin = origin, target = target,
                applyDamage = applyDamage, consumeAmmo = hit.ConsumeAmmo, attacker = attack.Attacker.Sheet,
                attack = attack
            };
        }

        /// <summary>
        /// Laser ammo aims at the last range node in the attack direction, falling back to the
        /// pivot. Physical ammo with targets aims at the first target's world position. Every other
        /// case aims at the pivot.
        /// </summary>
        private Vector3 GetTarget(AttackContext attack, HitContext hit)
        {
            TargetList targets = hit.Targets;

            Vector3 target;
            if (attack.HasAbility(_laserAmmo))
            {
                using (attack.RangeContext.PoolNodes(attack.Direction, out List<Node> nodes))
                {
                    target = nodes.Last()?.ElevatedPosition ?? attack.Pivot.ElevatedPosition;
                }                    
            }
            else if (attack.HasAbility(_physicalAmmo) && !targets.IsNullOrEmpty())
            {
                target = targets[0].WorldPosition;
            }
            else
            {
                target = attack.Pivot.ElevatedPosition;
            }

            return target;
        }

        /// <summary>
        /// For real attacks with a config, the camera shake is tracked in routines while ground
        /// impacts spawn unawaited. Each target then gets its hit routine. When a target's damage
        /// came from another attack, that attack's weapon impact sound, fx and ground impacts also
        /// play at the target. Listeners are told about the hit before the method waits for all
        /// routines.
        /// </summary>
        private IEnumerator OnProjectileHit(AttackContext attack, HitContext hit, bool applyDamage)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> routines))
            {
                if (applyDamage && attack.Weapon.IsNotNull() &&
                    _fxTable.TryGetProjectileConfig(attack.Weapon.Sheet, attack.Direction, out PoolableProjectileConfig
                            fx,
                        attack.Attacker.Sheet))
                {
                    routines.StartAndAddRoutine(CamShake.Shake(fx.camShakeIntensity, fx.camShakeDuration));

                    // Not yielded, so the impacts spawn in the background while the hit goes on; the
                    // config is freed once they have spawned.
                    CoroutineHelper.StartCoroutine(SpawnGroundImpacts(attack, fx).Append(() => { fx.Free(); }));
                }

                Dictionary<Target, DamageContext> damageContexts = hit.Damages;
                if (applyDamage) Debug.Log($"<color=red>{attack.Attacker.name}</color> HIT TARGETS", this);
                foreach (Target target in hit.Targets)
                {
                    if (!damageContexts.TryGetValue(target, out DamageContext damageContext))
                    {
                        Debug.LogError($"Can't found the damageContext of the target {target}", this);
                    }
                    else if (damageContext.AttackContext != attack && attack.Weapon.IsNotNull())
                    {
                        // Chain reaction fx are looked up with a fixed NorthWest direction and
                        // without an attacker sheet. The config is freed once its ground impacts
                        // have spawned.
                        if (_fxTable.TryGetProjectileConfig(damageContext.AttackContext.Weapon?.Sheet,
                                EDirection.NorthWest, out PoolableProjectileConfig
                                    chainReactionFx))
                        {
                            target.TryGetTransform(out Transform targetTransform);
                            _audioConfig.player.Play(chainReactionFx.impactSfx, targetTransform);
                            ProjectilePlayer.PlayImpactFx(chainReactionFx, EDirection.NorthWest, target.WorldPosition,
                                applyDamage, damageContext.AttackContext);
                            CoroutineHelper.StartCoroutine(SpawnGroundImpacts(damageContext.AttackContext, chainReactionFx)
                                .Append(() => { chainReactionFx.Free(); }));
                        }
                    }

                    routines.StartAndAddRoutine(_applyDamage.PlayHit(damageContext, applyDamage));
                }

                _onHit?.Invoke(hit);
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// Does nothing for visual-only attacks or without a weapon config. It returns the impact
        /// sound for Hit to play and frees the config right after reading it. Grenade systems play
        /// the attack sound at once, and others play it after framesBeforeFire frames, the same
        /// wait Hit uses before firing.
        /// </summary>
        private void HitAudio(AttackContext attack, bool applyDamage, out AudioEvent impactSFX)
        {
            impactSFX = null;
            if (!applyDamage || attack.Weapon.IsNull() || !_fxTable.TryGetProjectileConfig(attack.Weapon.Sheet,
                    attack.Direction, out PoolableProjectileConfig fx,
                    attack.Attacker.Sheet)) return;
            impactSFX = fx.impactSfx;
            int framesBeforeSfx = fx.framesBeforeFire;
            fx.Free();
            if (attack.IsWeaponSystem(_audioConfig.grenade))
            {
                AttackSFX(attack);
            }
            else
            {
                //sync SFX with weapon fire timing
                CoroutineHelper.StartCoroutine(Tick.WaitForFrames(framesBeforeSfx)
                    .Append(() => { AttackSFX(attack); }));
            }
        }

        /// <summary>
        /// Fills one pooled parameter set from the attacker, entity and weapon tables and passes it
        /// with the attack sound.
        /// </summary>
        private void AttackSFX(AttackContext attack)
        {
            using (PoolableDictionary<string, float>.Pool(out Dictionary<string, float> parameters))
            {
                _audioConfig.attacker.Fill(attack.Attacker, parameters);
                _audioConfig.entity.Fill(attack.Attacker, parameters);
                _audioConfig.weapon.Fill(attack.Weapon, parameters);
                _audioConfig.player.Play(_audioConfig.attack, attack.Attacker.transform, parameters: parameters);
            }
        }

        /// <summary>
        /// Plays at the projectile's aim point, which is not always a target's position.
        /// </summary>
        private void HitSFX(AttackContext attack, HitContext hit, AudioEvent impactSFX, SProjectile projectile)
        {
            _audioConfig.player.Play(impactSFX, projectile.target);
        }

        private void HitTargetSFX(AttackContext attack, HitContext hit)
        {
            foreach (Target target in hit.Targets)
            {
                HitSFX(attack, hit, target);
            }
        }

        /// <summary>
        /// Each target must have an entry in hit.Damages, or the indexer throws. A destructible
        /// sound plays in addition to the hit sound. The hit sound starts as death or hit, switches
        /// to no-damage when the applied damage is zero or less, and finally falls back to hit for
        /// bosses whose sheet is in the ignore list.
        /// </summary>
        private void HitSFX(AttackContext attack, HitContext hit, Target target)
        {
            bool targetKilled = hit.Damages[target].IsTargetKilled;

            if (_audioConfig.destructile.TryGetSfx(target, targetKilled, out AudioEvent destructibleSfx))
            {
                _audioConfig.player.Play(destructibleSfx, target.WorldPosition);
            }

            using (PoolableDictionary<string, float>.Pool(out Dictionary<string, float> parameters))
            {
                _audioConfig.attacker.Fill(attack.Attacker, parameters);
                _audioConfig.entityTable.Fill(target, parameters);
                target.TryGetTransform(out Transform targetTransform);
                _audioConfig.attackerWeapon.Fill(attack.Weapon, parameters);
                AudioEvent hitSfx = targetKilled ? _audioConfig.death : _audioConfig.hit;
                if (hit.Damages.TryGetValue(target, out DamageContext damageContext) &&
                    damageContext.AppliedDamage <= 0)
                {
                    hitSfx = _audioConfig.noDamage;
                }

                //ignore death sfx for bosses
                if (target.IsBoss() &&
                    target.BossModule.Owner.IsNotNull() &&
                    target.BossModule.Owner.Sheet.IsNotNull() &&
                    _audioConfig.bossIgnoreDeathSfx.Contains(target.BossModule.Owner.Sheet))
                {
                    hitSfx = _audioConfig.hit;
                }

                _audioConfig.player.Play(hitSfx, targetTransform, parameters: parameters);
            }
        }

        /// <summary>
        /// Serialized bundle of audio settings. The attacker, entity and weapon tables fill the
        /// attack sound's parameters, while the attacker, entityTable and attackerWeapon tables
        /// fill each target's hit sound. grenade selects the immediate attack sound in HitAudio.
        /// </summary>
        [System.Serializable]
        private struct AudioConfig
        {
            public AudioPlayer player;
            public AudioEvent attack;
            public AudioEvent hit;
            public AudioEvent death;
            public AudioEvent noDamage;
            public CharacterAudioParameterTable attacker;
            public CharacterAudioParameterTable entity;
            public EntityAudioParameterTable entityTable;
            public WeaponSystemAudioParameterTable attackerWeapon;
            public WeaponSystemAudioParameterTable weapon;
            public DestructibleSfxTable destructile;
            public WeaponSystem grenade;
            public List<LevelBuilding.BossSheet> bossIgnoreDeathSfx;
        }
    }
}
