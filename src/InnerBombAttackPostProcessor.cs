/*
 * For each part of an attack whose attacker carries the inner bomb status and that killed enemies,
 * spawns a mine on each killed enemy's previous node through the hypertension post-processor. It
 * then toggles the status on that attacker and shows a feedback. The step always reports work to
 * do, and for attacks with nothing to act on the routine ends without effect.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "InnerBombAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/InnerBombAttackPostProcessor")]
    internal class InnerBombAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private string _feedback = "Inner bomb";
        [SerializeField] private HypertensionAttackPostProcessor _hypertension;
        [SerializeField] private Status _innerBomb;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            // Frags map each attack part to a pooled list of the targets it killed.
            using (attack.PoolFragsPerAttackRecursive(out var frags))
            {
                foreach (var frag in frags)
                {
                    if (!frag.Key.AttackerHasStatus(_innerBomb)) continue;
                    if (frag.Value.List.IsNullOrEmpty()) continue;

                    using (PoolableList<CharacterInstance>.Pool(out var enemies))
                    {
                        foreach (var target in frag.Value.List)
                        {
                            if (target.IsEnemy(out var enemy))
                            {
                                enemies.Add(enemy);
                            }
                        }

                        if (!enemies.IsNullOrEmpty())
                        {
                            yield return Run(frag.Key, enemies);
                        }
                    }
                }

                // The pooled lists held as values are freed before the using block releases the
                // dictionary itself.
                frags.FreeValuesAndClear();
            }
        }

        private IEnumerator Run(AttackContext attack, List<CharacterInstance> enemies)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var target in enemies)
                {
                    // Mine spawns for all enemies start at once.
                    CoroutineHelper.StartAndAddRoutine(
                        _hypertension.SpawnMine(attack.Graph, attack.Attacker, target.PreviousNode, false, true), routines);
                }

                // The status is toggled while the attacker has it, as checked above, and before
                // the mines finish.
                attack.Attacker.AddStatus(_innerBomb, toggle: true);
                if (!_feedback.IsNullOrWhitespace())
                {
                    yield return CharacterFeedback.FeedbackStatus(_feedback, attack.Attacker, _innerBomb);
                }
                // The feedback plays first, then the routine waits for every mine spawn to finish.
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
    }
}
