/*
 * When an enemy's path is processed, player units with the vigilance status whose watched area
 * covers the path's target node each fire an interception attack at it. PostProcess narrows the
 * pre-processor's pooled list to those units and hands it to Perform, which frees it after the
 * loop. When no unit is left, PostProcess frees the list and returns false. Each attack uses the
 * best attack that reaches the enemy's current node, has its cost set to 0, focuses the camera on
 * the shooter, plays synchronization effects, then attacks, post-processes, and adds the vigilance
 * status to the shooter.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "VigilancePathPostProcessor", menuName = "ValleLia/" + nameof(TacticMap) + "/PathPostProcess/VigilancePathPostProcessor")]
    internal class VigilancePathPostProcessor : PathPostProcessor
    {

        [SerializeField]
        private string _feedback = "Vigilance";
        [SerializeField]
        private Status _vigilance;
        [SerializeField]
        private AttackFactory _factory;
        [SerializeField]
        private AttackManager _manager;
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private SynchronizationPostProcessor _synchronizationPostProcessor;
        [SerializeField]
        private VigilancePathPreProcessor _preProcessor;
        [SerializeField]
        private AttackPostProcess _attackPostProcess;

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            postProcess = null;
            if (!path.Owner.IsEnemy())
                return false;
            TacticMapGraph tacticMap = path.Graph;
            PoolableList<CharacterInstance> unitsWithVigilance = _preProcessor.GetUnitsWithVigilance();
            using (PoolableList<Node>.Pool(out var nodesInVigilance))
            {
                // Iterates backwards so RemoveAt does not shift entries not yet visited. The node
                // list is cleared for each unit, and extends are excluded.
                for (int i = unitsWithVigilance.List.Count - 1; i >= 0; i--)
                {
                    nodesInVigilance.Clear();
                    _preProcessor.FillNodesInVigilance(tacticMap, unitsWithVigilance.List[i], nodesInVigilance, false);
                    if (!nodesInVigilance.Contains(path.Target))
                        unitsWithVigilance.List.RemoveAt(i);
                }
            }
            if (unitsWithVigilance.List.IsNullOrEmpty())
            {
                unitsWithVigilance.Free();
                return false;
            }
            postProcess = Perform(path.Owner, unitsWithVigilance);
            return true;
        }

        private IEnumerator Perform(CharacterInstance target, PoolableList<CharacterInstance> unitsWithVigilance)
        {
            foreach (CharacterInstance w in unitsWithVigilance.List)
            {
                // Rechecked before each watcher, so shooting stops once the target dies; the
                // target's current node is read at that moment.
                if (target.Alive)
                    yield return PerformAttack(w, target.CurrentNode);
            }
            unitsWithVigilance.Free();
        }
        private IEnumerator PerformAttack(CharacterInstance unit, Node target)
        {
            using (PoolableList<Node>.Pool(out var targets))
            {
                targets.Add(target);
                if (!SynchronizationHelper.TryGetBestAttackInRange(_factory, _flow.TacticMap, targets, unit, out AttackContext interceptionAttack))
                {
                    // A watcher with no attack that reaches the node is logged and skipped, and
                    // the remaining watchers still fire.
                    Debug.LogError($"[VigilancePathPostProcessor] {unit.name} can't get an attack that reach the node {target}", this);
                    yield break;
                }
                interceptionAttack.SetCost(0);
                yield return _flow.Camera.Focus(unit.CurrentNode, unit.CurrentDirection, 0);
                // Feedback runs as a detached coroutine, in parallel with the effects and the
                // attack.
                CoroutineHelper.StartCoroutine(CharacterFeedback.FeedbackStatus(_feedback, unit, _vigilance));
                yield return _synchronizationPostProcessor.PlayFx(interceptionAttack);
                yield return _manager.Attack(interceptionAttack);
                yield return _attackPostProcess.PostProcess(interceptionAttack);
                unit.AddStatus(_vigilance);
            }
        }
    }
}
