/*
 * Plays a victory sequence on the tactic map once the mission's main objective type is known.
 * PostProcess hands back a coroutine that makes the player party play victory and then yields the
 * fear, planes, explosions, helicopter and crate stages one after another. Each stage runs only if
 * its own config lists that objective type. Stages spawn Addressables prefabs synchronously and
 * record their handles in a shared list. After the last stage a BlackScreen.onLoad handler is
 * hooked, and it releases every recorded instance the first time it fires while the black screen
 * is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Values;
using Random = UnityEngine.Random;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class VictoryAnimationFlowPostProcessor : FlowPostProcessor
    {
        /// <summary>
        /// Supplies the camera and the tactic map: the camera gives the plane origin, helicopter
        /// focus and crate visibility, and the map gives the exit zone and free nodes.
        /// </summary>
        [SerializeField] private TacticMapFlowManager                    _flow;
        [SerializeField] private ObjectivesContextReference              _objectives;
        [SerializeField] private CharacterParty                          _playerParty;
        [SerializeField] private CharacterParty                          _enemyParty;
        /// <summary>
        /// The prefab that GoTo spawns for the helicopter and the crates; Instantiate uses its
        /// CharacterAnimPlayer component directly, so the prefab has to carry one.
        /// </summary>
        [SerializeField] public  AssetReferenceGameObject                _prefabRef;
        [SerializeField] private AudioPlayer                             _audioPlayer;
        [SerializeField] private PlanesGlobalConfig                      _planesGlobal;
        [SerializeField] private FearConfig                              _fear;
        [SerializeField] private PlanesConfig                            _planes;
        [SerializeField] private ExplosionsConfig                        _explosions;
        [SerializeField] private HelicopterConfig                        _helicopter;
        [SerializeField] private CratesConfig                            _crates;
        /// <summary>
        /// Holds every instance spawned here, filled by Plane and Instantiate; only Release empties
        /// it.
        /// </summary>
        private                  List<AsyncOperationHandle<GameObject>>  _handles;
        private                  Action<bool>                            _onBlackScreen;

        /// <summary>
        /// Created lazily with room for 10 handles; more handles simply grow the list.
        /// </summary>
        private List<AsyncOperationHandle<GameObject>> Handles => _handles ??= new List<AsyncOperationHandle<GameObject>>(10);
        /// <summary>
        /// Caches the handler delegate so subscribing and unsubscribing reuse one instance instead
        /// of allocating a new one each time.
        /// </summary>
        private Action<bool>                           OnBlackScreenAction => _onBlackScreen ??= OnBlackScreen;

        /// <summary>
        /// If any link from the objectives reference down to the main objective's type is missing,
        /// no routine is given and false is returned; otherwise the routine is returned without
        /// being started.
        /// </summary>
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            if (_objectives.IsNull() || _objectives.Object == null || _objectives.Object.MainObjective.IsNull() || _objectives.Object.MainObjective.ObjectiveType.IsNull())
            {
                postProcess = null;
                return false;
            }

            var mainObjectiveType = _objectives.Object.MainObjective.ObjectiveType;
            postProcess = PostProcess(mainObjectiveType);
            return true;
        }

        private IEnumerator PostProcess(MissionObjectiveType objectiveType)
        {
            // Each player character first loses its statuses and the animation override for its
            // current facing, then plays victory; no wait happens between characters.
            foreach (var instance in _playerParty.Instances)
            {
                instance.ClearStatuses();
                instance.View.ClearAnimationOverride(instance.CurrentDirection);
                instance.PlayVictory();
            }

            // After a half-second pause, each stage is yielded as a nested routine so it follows
            // the previous one; a stage whose config lacks the objective ends at once.
            yield return new RentetorWaitForSeconds(.5f);
            yield return Fear(objectiveType);
            yield return Planes(objectiveType);
            yield return Explosions(objectiveType);
            yield return Helicopter(objectiveType);
            yield return Crates(objectiveType);

            // Removing before adding keeps at most one subscription even if the sequence plays
            // again. Spawned objects stay on screen until the handler releases them.
            BlackScreen.onLoad -= OnBlackScreenAction;
            BlackScreen.onLoad += OnBlackScreenAction;
        }

        /// <summary>
        /// Base for every stage config: the stage runs only when its objectives list contains the
        /// main objective type, so an empty list turns the stage off.
        /// </summary>
        [Serializable]
        private class Config
        {
            public List<MissionObjectiveType> objectives;
        }

        [Serializable]
        private class FearConfig : Config
        {
            /// <summary>
            /// Animation names played on enemies; fearIdle also decides which enemies take part.
            /// </summary>
            public string fearStart = "fearStart";
            public string fearIdle  = "fearIdle";
        }

        /// <summary>
        /// Enemies whose view has the idle animation play the start animation and then loop idle,
        /// all at the same time, and the stage waits on every routine it started.
        /// </summary>
        private IEnumerator Fear(MissionObjectiveType objective)
        {
            if (!_fear.objectives.Contains(objective))
                yield break;

            // The pooled routine list goes back to the pool when the block ends, after the wait.
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (CharacterInstance instance in _enemyParty.Instances)
                {
                    if (!instance.View.HasAnimation(_fear.fearIdle))
                        continue;
                    
                    CoroutineHelper.StartAndAddRoutine(instance.PlayAnimThenLoop(_fear.fearStart, _fear.fearIdle), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        [Serializable]
        private class PlanesGlobalConfig
        {
            public AudioEvent sfx;
            /// <summary>
            /// startOffset and target scale direction from the plane's center; with direction (1,
            /// .5), startOffset -1 and target 1, a plane flies from center + (-1, -0.5) to center +
            /// (1, 0.5).
            /// </summary>
            public float startOffset = -1;
            public float target      = 1;
            public Vector2 direction = new(1, .5f);
        }

        [Serializable]
        private class PlanesConfig : Config
        {
            public AssetReferenceGameObject planePrefabRef;
            public PlaneTravelConfig        travel;
        }

        [Serializable]
        private class PlaneTravelConfig
        {
            /// <summary>
            /// Offset of the flight's center from the camera position, which has its z set to 0.
            /// </summary>
            public Vector2 centerOffset;
            public float   duration       = 1;
        }
        
        private IEnumerator Planes(MissionObjectiveType objective)
        {
            if (!_planes.objectives.Contains(objective))
                yield break;

            _audioPlayer.SafePlay(_planesGlobal.sfx);
            yield return Plane(_planes.travel, _planes.planePrefabRef);
        }

        /// <summary>
        /// The instance loads synchronously, so WaitForCompletion holds the frame until it is
        /// ready. The plane is not destroyed when it lands and stays until Release.
        /// </summary>
        private IEnumerator Plane(PlaneTravelConfig config, AssetReferenceGameObject prefab)
        {
            //instantiate
            var handle = Addressables.InstantiateAsync(prefab);
            Handles.Add(handle);
            handle.WaitForCompletion();
            var transform = handle.Result.transform;
            
            //coords
            var origin     = _flow.Camera.transform.position.SetZ(0);
            var planCenter = origin + config.centerOffset.ToVector3();
            var start      = planCenter + _planesGlobal.startOffset * _planesGlobal.direction.ToVector3();
            var end        = planCenter + _planesGlobal.target * _planesGlobal.direction.ToVector3();

            transform.SetPosition(start);

            //lerp
            yield return transform.LerpPosition(config.duration, end);
        } 
        
        [Serializable]
        private class ExplosionsConfig : Config
        {
            public AssetReferenceGameObject    planePrefabRef;
            public List<PlaneTravelConfig>     planes;
            public List<FxHandle>              explosions;
            public List<AudioEvent>            sfxs;
            /// <summary>
            /// The delays are counted in frames; delayBetweenExplosions is the range a frame count
            /// is drawn from for each enemy.
            /// </summary>
            public int                         delayBetweenPlanes = 3;
            public int                         delayBeforeExplosions = 10;
            public Vector2Int                  delayBetweenExplosions = new Vector2Int(2, 10);
        }

        /// <summary>
        /// Fighter jets start in parallel, and after delayBeforeExplosions frames each enemy in
        /// turn gets an explosion and a death. The stage then waits for the jets and every death
        /// routine.
        /// </summary>
        private IEnumerator Explosions(MissionObjectiveType objective)
        {
            if (!_explosions.objectives.Contains(objective))
                yield break;

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                CoroutineHelper.StartAndAddRoutine(FighterJets(), routines);
                yield return Tick.WaitForFrames(_explosions.delayBeforeExplosions);
                
                foreach (var instance in _enemyParty.Instances)
                {
                    //sfx
                    var index = Random.Range(0, _explosions.explosions.Count);
                    var handle = _explosions.explosions.SafeGet(index);
                    var sfx = _explosions.sfxs.SafeGet(index);
                    _audioPlayer.SafePlay(sfx, instance);

                    //death
                    instance.FxOverlay(handle);
                    // Deaths are collected rather than awaited, so the next explosion follows
                    // after only the random frame delay; the death cannot be revived.
                    CoroutineHelper.StartAndAddRoutine(instance.PlayDeath(instance.CurrentDirection, "Grenade", ECanRevive.CannotRevive), routines);

                    //delay
                    var delay = RandomHelper.RandomRange(_explosions.delayBetweenExplosions);
                    yield return Tick.WaitForFrames(delay);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// Plays the global plane sound once, then launches every configured plane with
        /// delayBetweenPlanes frames between launches, and returns only when all flights have
        /// ended.
        /// </summary>
        private IEnumerator FighterJets()
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                _audioPlayer.SafePlay(_planesGlobal.sfx);

                for (int i = 0; i < _explosions.planes.Count; i++)
                {
                    var plane = _explosions.planes[i];
                    CoroutineHelper.StartAndAddRoutine(Plane(plane, _explosions.planePrefabRef), routines);
                    yield return Tick.WaitForFrames(_explosions.delayBetweenPlanes);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        [Serializable]
        private class HelicopterConfig : Config
        {
            public Vector2      startOffset = new(10, 2);
            public Vector2      targetOffset = new(0, 0);
            public float        duration = .5f;
            public int          delayBeforeStopSfx = 10;
            public CurveValueRef speedCurve;
            public AudioEvent   sfx;
            public FxHandle     loopDoorClosed;
            public FxHandle     openDoor;
            public FxHandle     loopDoorOpened;
        }

        /// <summary>
        /// The helicopter lands at the exit zone's barycentre plus targetOffset and starts
        /// startOffset away from that point. With the defaults (10, 2) and (0, 0), it starts at
        /// barycentre + (10, 2). The camera focuses on the landing point before the flight starts.
        /// </summary>
        private IEnumerator Helicopter(MissionObjectiveType objective)
        {
            if (!_helicopter.objectives.Contains(objective))
                yield break;

            Vector3 barycentre = _flow.TacticMap.ExitZone.Barycentre();
            var target = barycentre + _helicopter.targetOffset.ToVector3();
            var start = target + _helicopter.startOffset.ToVector3();
            
            yield return _flow.Camera.FocusRoutine(target);
            
            // GoTo starts the helicopter sound, which is stopped delayBeforeStopSfx frames after
            // the door-open animation and the switch to the open-door loop.
            yield return GoTo(_helicopter.loopDoorClosed, _helicopter.openDoor, _helicopter.loopDoorOpened, start, target,  _helicopter.duration,_helicopter.speedCurve, "LateCharacters", 0, _helicopter.sfx);
            
            yield return Tick.WaitForFrames(_helicopter.delayBeforeStopSfx);
            _audioPlayer.SafeStop(_helicopter.sfx);
        }

        [Serializable]
        private class Crate
        {
            public FxHandle idleParachute;
            public FxHandle land;
            public FxHandle idle;
        }

        [Serializable]
        private class CratesConfig : Config
        {
            public Vector2      startOffset = new(0, 5);
            public float        duration = 1;
            public CurveValueRef speedCurve;
            public Crate        ammo;
            public Crate        bonus;
            public Crate        health;
            public Crate        blank;
        }

        /// <summary>
        /// Each crate type gets one of up to four random visible free nodes. If fewer are picked,
        /// the remaining crates get the default node, and CrateAnim skips a null node.
        /// </summary>
        private IEnumerator Crates(MissionObjectiveType obejctive)
        {
            if (!_crates.objectives.Contains(obejctive))
                yield break;

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                // Both pooled lists are returned when the method exits, after the wait, in reverse
                // order of declaration.
                using var _ = PoolCrateTargets(out var nodes);
                using var targets = nodes.PoolRandoms(4, out var selected);
                CoroutineHelper.StartAndAddRoutine(CrateAnim(_crates.ammo, selected.SafeGetWithDefault(0)), routines);
                CoroutineHelper.StartAndAddRoutine(CrateAnim(_crates.bonus, selected.SafeGetWithDefault(1)), routines);
                CoroutineHelper.StartAndAddRoutine(CrateAnim(_crates.health, selected.SafeGetWithDefault(2)), routines);
                CoroutineHelper.StartAndAddRoutine(CrateAnim(_crates.blank, selected.SafeGetWithDefault(3)), routines);
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// The caller owns the returned pooled list and must dispose it. Walking backwards lets
        /// RemoveAt drop nodes outside the camera viewport without skipping any.
        /// </summary>
        private PoolableList<Node> PoolCrateTargets(out List<Node> nodes)
        {
            var data = _flow.TacticMap.PoolAllNodesAvailable(out nodes);
            
            for (int i = nodes.Count -1 ; i >= 0 ; i--)
            {
                if (!_flow.Camera.IsInViewport(nodes[i].ElevatedPosition))
                    nodes.RemoveAt(i);
            }
            
            return data;
        }

        private IEnumerator CrateAnim(Crate config, Node node)
        {
            if (node == null)
                yield break;
            
            var target = node.ElevatedPosition;
            var start = target + _crates.startOffset.ToVector3();
            // Crates drop from startOffset above the node, using the node's z as sorting order on
            // the Characters layer.
            yield return GoTo(config.idleParachute, config.land, config.idle, start, target, _crates.duration, _crates.speedCurve, "Characters", node.z);
        }
        
        /// <summary>
        /// Spawns an animated object at start, sets its sorting and starts the optional sound on
        /// its transform. It loops the travel animation while easing to target along speedCurve,
        /// plays the arrival animation once, then loops idle until Release destroys it.
        /// </summary>
        private IEnumerator GoTo(FxHandle idleGo, FxHandle arrival, FxHandle idle, Vector3 start, Vector3 target, float duration, CurveValueRef speedCurve, string sortingLayer, int sortingOrder, AudioEvent sfx = null)
        {
            CharacterAnimPlayer player = Instantiate();
            player.InitTick();
            player.SetPosition(start);
            player.Renderer.SetSorting(sortingLayer, sortingOrder);
            _audioPlayer.SafePlay(sfx, player.transform);
            
            Loop(player, idleGo);
            yield return player.transform.LerpPosition(duration, target, speedCurve);
            yield return Play(player, arrival);
            Loop(player, idle);
        }

        private void Loop(CharacterAnimPlayer player, FxHandle anim)
        {
            // Loop starts the animation and returns at once, while Play yields until the animation
            // ends.
            OrientedMsAnimation anime = FxPlayer.GetAnimation(anim);
            player.Loop(anime, false);
        }

        private IEnumerator Play(CharacterAnimPlayer player, FxHandle anim)
        {
            OrientedMsAnimation anime = FxPlayer.GetAnimation(anim);
            yield return player.PlayRoutine(anime, false);
        }

        /// <summary>
        /// Loads synchronously and records the handle so Release can free the instance later.
        /// </summary>
        private CharacterAnimPlayer Instantiate()
        {
            var loading = Addressables.InstantiateAsync(_prefabRef);
            Handles.Add(loading);
            loading.WaitForCompletion();
            return loading.Result.GetComponent<CharacterAnimPlayer>();
        }

        /// <summary>
        /// Releases every recorded instance and clears the list, so a second call releases nothing
        /// twice.
        /// </summary>
        private void Release()
        {
            foreach (var x in Handles)
            {
                Addressables.Release(x);
            }
            Handles.Clear();
        }

        /// <summary>
        /// The load flag is ignored; the handler acts only while the black screen is active and
        /// unsubscribes before releasing, so later loads do nothing.
        /// </summary>
        private void OnBlackScreen(bool load)
        {
            if (BlackScreen.Active)
            {
                BlackScreen.onLoad -= OnBlackScreenAction;
                Release();
            }
        }
        
        /// <summary>
        /// Starts the whole sequence behind the same null checks as the flow entry point.
        /// </summary>
        private void Play()
        {
            if (PostProcess(out var routine))
                CoroutineHelper.StartCoroutine(routine);
        }
        
        /// <summary>
        /// Each of these starts a single stage with the first objective in that stage's own list,
        /// so the stage's Contains check accepts it.
        /// </summary>
        private void Fear()
        {
            CoroutineHelper.StartCoroutine(Fear(_fear.objectives.SafeGet(0)));
        }
        
        private void Planes()
        {
            CoroutineHelper.StartCoroutine(Planes(_planes.objectives.SafeGet(0)));
        }
        
        private void Explosions()
        {
            CoroutineHelper.StartCoroutine(Explosions(_explosions.objectives.SafeGet(0)));
        }
        
        private void Helicopter()
        {
            CoroutineHelper.StartCoroutine(Helicopter(_helicopter.objectives.SafeGet(0)));
        }
        
        private void Crates()
        {
            CoroutineHelper.StartCoroutine(Crates(_crates.objectives.SafeGet(0)));
        }
    }
}
