/*
 * For each player unit that has the smoke bomb ability, it gathers the nodes of the _aoe pattern
 * around the unit, facing north. It then finds the units on those nodes, the enemies among them,
 * and the enemies that lack the smoke status. If at least one such enemy exists, it focuses the
 * camera on the area. It then starts the ability feedback and a status application for each enemy
 * in the area all at once, and waits for all of them. Units are processed one after another.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;
using Node = Rentetor.ValleLia.Pathfinding.Node;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "SmokeBombFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/SmokeBombFlowPostProcessor")]
    internal class SmokeBombFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow = default;

        [SerializeField] private CharacterParty _playerParty = default;
        [SerializeField] private ApplyStatusDurationBonusTable _bonusTable = default;
        [SerializeField] private AoEPatron _aoe = default;
        [SerializeField] private SSmokeBomb _smokeBomb = default;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess()
        {
            // Each unit's effect is awaited before the next unit starts.
            using (_playerParty.PoolUnitsWithAbility(_smokeBomb.ability, out var units))
            {
                foreach (CharacterInstance unit in units)
                    yield return Perform(unit);
            }
        }

        private IEnumerator Perform(CharacterInstance unit)
        {
            // The pools are nested, so each is released in reverse order when the coroutine
            // leaves, including on the early exit.
            using (_flow.TacticMap.PoolAoeNodes(_aoe, unit.CurrentNode, EDirection.North, out var _nodes))
            {
                using (_flow.TacticMap.PoolUnitsOnNodes(_nodes, out var _units))
                {
                    using (_units.PoolEnemies(out var _enemies))
                    {
                        using (_enemies.PoolUnitsWithoutStatus(_smokeBomb.status, out var _targets))
                        {
                            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
                            {
                                // If every enemy in the area already has the status, or there are
                                // none, this unit does nothing and the camera does not move.
                                if (_targets.IsNullOrEmpty())
                                    yield break;

                                yield return _flow.FocusMultipleTargets(_nodes, false);

                                // Feedback and status routines are started without waiting and
                                // collected in routines, so they play in parallel.
                                CoroutineHelper.StartAndAddRoutine(
                                    CharacterFeedback.FeedbackAbility(_smokeBomb.feedback, unit, _smokeBomb.ability),
                                    routines);
                                foreach (CharacterInstance target in _enemies)
                                    CoroutineHelper.StartAndAddRoutine(
                                        ApplyStatus.Apply(unit, _bonusTable, target, _smokeBomb.status,
                                            _smokeBomb.duration, null, _smokeBomb.ability), routines);

                                // Waits until the feedback and every status application have
                                // completed.
                                yield return CoroutineHelper.WaitForRoutines(routines);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inspector data for the effect: the ability that triggers it, the status and duration to
        /// apply, and the feedback passed to FeedbackAbility.
        /// </summary>
        [System.Serializable]
        private struct SSmokeBomb
        {
            public Ability ability;
            public Status status;
            public int duration;
            public string feedback;
        }
    }
}
