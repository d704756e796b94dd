/*
 * Each pass, it takes every Incubator prop module on the tactic map, calls Increment on it, and
 * then acts on its turnsSinceSpawn. When the count reaches _turnsBeforeSpawn, it spawns
 * _mutatedSoldier on the incubator's node and reveals it with an animation. When the count is
 * exactly one below, it focuses the camera on the incubator, knocks it, and shows feedback.
 * Incubators are handled one at a time, because every step is yielded before the next incubator
 * starts.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Localization;
using Rentetor.Tools.Audio;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "IncubatorFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/IncubatorFlowPostProcessor")]
    internal class IncubatorFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow = default;
        [SerializeField] private EnemySheet _mutatedSoldier = default;
        [SerializeField] private TacticMapFactory _factory = default;
        /// <summary>
        /// Passed straight to RevealEnemyWithAnim along with _revealAnim.
        /// </summary>
        [SerializeField] private int _skipFrames = default;
        /// <summary>
        /// Threshold for both branches: with the default of 2, an incubator warns when its count is
        /// 1 and spawns when its count is 2 or more.
        /// </summary>
        [SerializeField] private int _turnsBeforeSpawn = 2;
        [SerializeField] private string _revealAnim = "jump";

        [SerializeField] private LocalizedStringHandler _feedback = default;
        [SerializeField] private AudioPlayer _audioPlayer = default;
        /// <summary>
        /// When false, only the first incubator that warns in a pass plays _announceSfx; the others
        /// still focus, knock and show feedback.
        /// </summary>
        [SerializeField] private bool _announceSfxForAllInstances = default;
        [SerializeField, FoldoutGroup("SFX")] private AudioEvent _announceSfx = default;
        [SerializeField, FoldoutGroup("SFX")] private AudioEvent _spawnSfx = default;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess()
        {
            using (_flow.TacticMap.PoolPropModules<Incubator>(out var incubators))
            {
                bool playedAnnounce = false;
                foreach (Incubator incubator in incubators)
                {
                    // Increment runs before the checks, so both thresholds compare against the
                    // updated count.
                    incubator.Increment();

                    var node = incubator.Origin;

                    if (incubator.Data.turnsSinceSpawn >= _turnsBeforeSpawn)
                    {
                        // The spawn coroutine is started before the camera focus is yielded, so
                        // spawning and the camera move run together; the spawn is then awaited.
                        WaitForRentetorCoroutine spawn = CoroutineHelper.StartCoroutine(_factory
                            .SpawnEnemy(_flow.TacticMap, _mutatedSoldier, node, EDirection.Southwest, false));
                        yield return _flow.FocusNode(node);
                        yield return spawn;
                        _audioPlayer.SafePlay(_spawnSfx, incubator.Origin.ElevatedPosition);
                        yield return incubator.OpenAnim();
                        // The reveal runs only if a character is actually found on the node after
                        // the spawn.
                        if (_flow.TacticMap.TryFindCharacterOnNode(node, out var c))
                            yield return _factory.RevealEnemyWithAnim(c, _revealAnim, _skipFrames);
                    }
                    else if (incubator.Data.turnsSinceSpawn == _turnsBeforeSpawn - 1)
                    {
                        yield return _flow.FocusNode(node);
                        if (!playedAnnounce || _announceSfxForAllInstances)
                        {
                            _audioPlayer.SafePlay(_announceSfx, incubator.Origin.ElevatedPosition);
                            playedAnnounce = true;
                        }

                        incubator.Knock();
                        yield return CharacterFeedback.Feedback(_feedback, node.ElevatedPosition, (Sprite)null);
                    }
                }
            }
        }
    }
}
