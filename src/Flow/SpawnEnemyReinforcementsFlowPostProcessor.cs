/*
 * Spawns the enemy reinforcements due this turn and records how many spawns are expected next
 * turn. It asks the reinforcement context for a map of nodes to enemy sheets. It clears that map
 * when the main objective is a survival objective whose turn count has been passed. Each remaining
 * entry spawns either an enemy, or, while ReplaceByIncubators is set, an incubator prop built from
 * the Addressables tile. After the camera frames all spawn nodes, the spawned enemies are dropped
 * into place with a ground effect in parallel. Finally, incubator replacement is switched off and
 * the next turn's spawn count is stored. LoadDependenciesImpl must have loaded the incubator tile
 * before an incubator spawn uses it.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Values;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "SpawnEnemyReinforcementsFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/SpawnEnemyReinforcementsFlowPostProcessor")]
    public class SpawnEnemyReinforcementsFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow = default;

        [SerializeField] private TacticMapFactory _tacticMapFactory = default;
        [SerializeField] private EnemyReinforcementsContextReference _enemyReinforcementsContext = default;
        [SerializeField] private EnemySheetsTable _enemiesTable = default;
        /// <summary>
        /// When false, each spawned enemy has its movement and attack points set to 0, so it cannot
        /// act right away.
        /// </summary>
        [SerializeField] private bool _spawnWithActionPoints = default;

        [SerializeField, FoldoutGroup("Survive")]
        private ObjectivesContextReference _objectives;

        [SerializeField, FoldoutGroup("Survive")]
        private MissionObjectiveType _survive;

        [SerializeField, FoldoutGroup("Survive")]
        private Characteristic _turnCount;

        [SerializeField, FoldoutGroup("FX")] private FxHandle _onTouchGroundFx = default;
        [SerializeField, FoldoutGroup("FX")] private FloatValueRef _verticalOffset = default;
        [SerializeField, FoldoutGroup("FX")] private CurveValueRef _revealCurve = default;
        [SerializeField, FoldoutGroup("FX")] private FloatValueRef _revealDuration = default;

        [SerializeField, FoldoutGroup("Incubators")]
        private PropModuleConfigTable _propModuleConfigTable = default;

        [SerializeField, FoldoutGroup("Incubators")]
        private AssetReferenceT<MsTile> _incubatorRef = default;

        [SerializeField, FoldoutGroup("Incubators")]
        private string _incubatorTilemapName = "Props";

        [SerializeField, FoldoutGroup("Audio")]
        private AudioPlayer _audioPlayer = default;

        [SerializeField, FoldoutGroup("Audio")]
        private AudioEvent _revealManySfx = default;

        [SerializeField, FoldoutGroup("Audio")]
        private AudioEvent _revealOneSfx = default;

        public int SpawnsForNextTurn { get; private set; }

        /// <summary>
        /// Reveals a single unit: it plays the one-unit sound at the unit's transform, then runs
        /// the same drop-in animation used for batch spawns.
        /// </summary>
        public IEnumerator Reveal(CharacterInstance unit)
        {
            _audioPlayer.SafePlay(_revealOneSfx, unit.transform);
            yield return SpawnAndReveal(unit);
        }

        #region Backups

        private MsTile _incubator;
        private AsyncOperationHandle<MsTile> _incubatorLoadOperation;

        /// <summary>
        /// The handle is kept so that ReleaseDependenciesImpl can release the same load.
        /// </summary>
        protected override IEnumerator LoadDependenciesImpl()
        {
            _incubatorLoadOperation = Addressables.LoadAssetAsync<MsTile>(_incubatorRef);
            yield return _incubatorLoadOperation;
            _incubator = _incubatorLoadOperation.Result;
        }

        protected override void ReleaseDependenciesImpl()
        {
            // Releases only when a tile was loaded; clearing _incubator makes a second call do
            // nothing.
            if (_incubator != null)
            {
                Addressables.Release(_incubatorLoadOperation);
                _incubator = null;
            }
        }

        #endregion

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess()
        {
            using (_enemyReinforcementsContext.Object.PoolSpawns(_flow.TacticMap, _enemiesTable,
                       out var spawns))
            {
                // spawnNodes is pooled from the map's keys before the survival check can clear the
                // map.
                using (spawns.Keys.Pool(out var spawnNodes))
                {
                    using (PoolableList<CharacterInstance>.Pool(out var spawnedEnemies))
                    {
                        using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
                        {
                            MissionObjective mainObjective =
                                _objectives.SafeGetObject()?.MainObjective;
                            // Example: if the objective's turn count is 10, then on turn 11 the
                            // difference is 10 - 11 = -1 and all spawns are cleared; on turn 10 it
                            // is 0 and spawns go ahead. A missing objective never clears.
                            if (mainObjective.IsNotNull() &&
                                mainObjective.ObjectiveType == _survive &&
                                mainObjective.GetValue(_turnCount) - _flow.Turns <= -1)
                                spawns.Clear();

                            // Each spawn is awaited in turn, so enemies appear one at a time
                            // before any reveal starts.
                            foreach (KeyValuePair<Node, EnemySheet> spawn in spawns)
                                yield return Spawn(spawn.Key, spawn.Value, spawnedEnemies);

                            // The camera frames every spawn node once, after all spawns and before
                            // the reveal animations.
                            yield return _flow.FocusMultipleTargets(spawnNodes, true);

                            foreach (CharacterInstance enemy in spawnedEnemies)
                                CoroutineHelper.StartAndAddRoutine(SpawnAndReveal(enemy), routines);

                            if (spawnedEnemies.Count > 0)
                            {
                                // One enemy plays the single sound and two or more play the many
                                // sound; with none spawned, no sound plays.
                                AudioEvent sfx = spawnedEnemies.Count > 1 ? _revealManySfx : _revealOneSfx;
                                _audioPlayer.SafePlay(sfx);
                            }

                            yield return CoroutineHelper.WaitForRoutines(routines);
                            // Reset after every pass, so incubator replacement applies to one
                            // spawn pass only.
                            _enemyReinforcementsContext.Object.SetReplaceByIncubators(false);
                            // The count for the next turn is read from the map after this turn's
                            // spawns and stored in the context.
                            int spawnCount = _flow.TacticMap.GetEnemyReinforcementsSpawnCount();
                            _enemyReinforcementsContext.Object.SetSpawnsForNextTurn(spawnCount);
                        }
                    }
                }
            }
        }

        private IEnumerator Spawn(Node node, EnemySheet sheet, List<CharacterInstance> spawnedEnemies)
        {
            // The facing is derived from the player team's barycentre node; only the enemy branch
            // uses it.
            Node playerTeamBarycentre = _flow.TacticMap.GetPlayerTeamBarycentre();
            EDirection direction = NodeExtensions.DirectionToNotAligned(node, playerTeamBarycentre);
            // The incubator branch places a prop synchronously and adds nothing to spawnedEnemies,
            // so nothing is revealed for that node.
            if (_enemyReinforcementsContext.Object.ReplaceByIncubators)
            {
                var tilemap = _flow.TacticMap.GetTilemapByNameOnNode(node, _incubatorTilemapName);
                _tacticMapFactory.SpawnProp(_flow.TacticMap, _propModuleConfigTable, tilemap, _incubator,
                    node);
            }
            else
                yield return Spawn(sheet, node, direction, spawnedEnemies);
        }
        /// <summary>
        /// Spawns the enemy, then reads back whatever character occupies the node.
        /// </summary>
        private IEnumerator Spawn(EnemySheet sheet, Node node, EDirection direction, List<CharacterInstance> spawnedEnemies)
        {
            yield return _tacticMapFactory.SpawnEnemy(_flow.TacticMap, sheet, node, direction, true);
            CharacterInstance spawned = _flow.TacticMap.GetCharacterOnNode(node);
            // If the spawn left no character on the node, spawned is null and nothing is added,
            // and the action-point reset below is skipped.
            spawnedEnemies.AddNotNullNoDuplicate(spawned);
            
            if (!_spawnWithActionPoints && spawned != null)
            {
                spawned.SetMovementActionPoints(0);
                spawned.SetAttackPoints(0);
            }
        }

        private IEnumerator SpawnAndReveal(CharacterInstance enemy)
        {
            // The enemy is raised by _verticalOffset, shown, then moved down to its node's
            // elevated position over _revealDuration along _revealCurve. The effect then plays
            // where it lands.
            enemy.transform.SetPosY(enemy.transform.position.y + _verticalOffset);
            enemy.Show();
            // The effect config is taken at the landing position and disposed once the effect has
            // played.
            using (FxConfig fx = _onTouchGroundFx.Get(enemy.CurrentNode.ElevatedPosition))
            {
                yield return enemy.transform.LerpPosition(_revealDuration, enemy.CurrentNode.ElevatedPosition,
                    _revealCurve);
                yield return FxPlayer.Play(fx);
            }
        }
    }
}
