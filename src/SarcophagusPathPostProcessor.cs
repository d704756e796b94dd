/*
 * Spawns enemies from sarcophagi when a player's move triggers them. It gathers every sarcophagus
 * on the map and, for each triggered one, stores the sarcophagus node closest to the path target
 * and the direction from that node to the target. It then starts all spawn routines together and
 * waits for them. The pooled list and dictionaries belong to the returned coroutine, which frees
 * them once spawning and prop cleanup are done.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SarcophagusPathPostProcessor", menuName = "ValleLia/TacticMap/PathPostProcess/SarcophagusPathPostProcessor")]
    internal class SarcophagusPathPostProcessor : PathPostProcessor
    {
        [SerializeField] private bool _playersOnly = true;
        [SerializeField] private bool _onlyTargetTriggers = true;
        [SerializeField] private Status _mummyStatus;
        [SerializeField] private TacticMapFlowManager _flow;


        /// <summary>
        /// The caller owns the three returned pools and must free them.
        /// </summary>
        public PoolableList<Sarcophagus> GetTriggeredSarcophagi(PathContext path, out PoolableDictionary<Sarcophagus, EDirection> directions, out PoolableDictionary<Sarcophagus, Node> nodes)
        {
            var pSarcophagi = _flow.TacticMap.PoolPropModules<Sarcophagus>();
            GetTriggered(path, pSarcophagi.List, out directions, out nodes);
            return pSarcophagi;
        }

        // Post process ----------------------------------------------------

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            var pSarcophagi = GetTriggeredSarcophagi(path, out var pDirections, out var pNodes);
            // This tests every sarcophagus on the map, not only triggered ones; untriggered ones
            // have no dictionary entries and are skipped later.
            if (pSarcophagi.List.IsNullOrEmpty())
            {
                pSarcophagi.Free();
                pDirections.Free();
                pNodes.Free();
                postProcess = null;
                return false;
            }

            postProcess = PostProcess(pSarcophagi, pDirections, pNodes);
            return true;
        }
        private void GetTriggered(PathContext path, List<Sarcophagus> sarcophagi, out PoolableDictionary<Sarcophagus, EDirection> directions, out PoolableDictionary<Sarcophagus, Node> nodes)
        {
            directions = PoolableDictionary<Sarcophagus, EDirection>.Pool();
            nodes = PoolableDictionary<Sarcophagus, Node>.Pool();

            // Nothing is triggered for a null owner, an owner in a vehicle or already mummified,
            // an enemy while players-only is set, or a path with no distance; the dictionaries
            // then stay empty but must still be freed.
            if (path == null || path.Owner.IsNull() || path.Owner.IsInVehicle() || (_playersOnly && path.Owner.IsEnemy())
                || path.Owner.HasStatus(_mummyStatus) || path.Distance <= 0)
            {
                return;
            }

            using (var pTriggers = GetPotentialTriggers(path))
            {
                foreach (var node in pTriggers.List)
                {
                    foreach (var sarco in sarcophagi)
                    {
                        if (sarco.IsInRange(node))
                        {
                            // Every trigger node that hits the same sarcophagus writes the same
                            // node and direction, because both depend only on the sarcophagus and
                            // the path target.
                            var relativeNode = sarco.Nodes.GetClosestInRange(path.Target);
                            var direction = relativeNode.DirectionToNotAligned(path.Target);
                            directions.Dictionary[sarco] = direction;
                            nodes.Dictionary[sarco] = relativeNode;
                        }
                    }
                }
            }
        }

        private PoolableList<Node> GetPotentialTriggers(PathContext path)
        {
            var pNodes = PoolableList<Node>.Pool(out var nodes);
            if (_onlyTargetTriggers)
            {
                // With _onlyTargetTriggers set only the destination counts; otherwise every path
                // node can trigger.
                nodes.Add(path.Target);
                return pNodes;
            }

            nodes.AddRange(path.path.Nodes);
            return pNodes;
        }

        private IEnumerator PostProcess(PoolableList<Sarcophagus> sarcophagi,PoolableDictionary<Sarcophagus, EDirection> directions, PoolableDictionary<Sarcophagus, Node> nodes)
        {
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var sarco in sarcophagi.List)
                {
                    if(directions.Dictionary.TryGetValue(sarco, out var direction) && nodes.Dictionary.TryGetValue(sarco, out var node))
                    {
                        // All spawn routines start together rather than one after another.
                        CoroutineHelper.StartAndAddRoutine(sarco.SpawnEnemyRoutine(_flow.TacticMap, node, direction, true), routines);
                    }
                }

                yield return CoroutineHelper.WaitForRoutines(routines);

                // Runs after every spawn routine has ended, so props deactivated by spawning are
                // removed.
                _flow.TacticMap.CleanDeactivatedProps();

                sarcophagi.Free();
                directions.Free();
                nodes.Free();
            }
        }
    }
}
