/*
 * Moves the player's escort character toward the map's exit zone. TryMove looks for the first
 * player-party instance built from _escortSheet. If there is none, postProcess is null and the
 * flow skips this step. Otherwise the coroutine fills the move-only range cache and tries a path
 * straight to the exit zone. Failing that, it targets reachable nodes closest to the exit zone. On
 * success, the escort focuses the path and walks it, the path post-process runs, movement is spent
 * and the next room may be revealed. When no path works, movement is simply spent.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "EscortMoveFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/EscortMoveFlowPostProcessor")]
    public class EscortMoveFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private PathFactory _pathFactory;
        [SerializeField]
        private PathPostProcess _pathPostProcess;
        [SerializeField]
        private CharacterParty _playerParty;
        [SerializeField]
        private CharacterSheet _escortSheet;
        [SerializeField]
        private UnitsRangeCache _rangeCache;


        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = TryMove();
            return postProcess != null;
        }


        private IEnumerator TryMove()
        {
            // Only the first instance matching the escort sheet is moved.
            foreach (CharacterInstance instance in _playerParty.AllInstances)
            {
                if (instance.Sheet != null && instance.Sheet == _escortSheet)
                {
                    return TryMove(instance);
                }
            }


            return null;
        }

        private IEnumerator TryMove(CharacterInstance agent)
        {

            // The range cache must be filled before TryGetPath, because the fallback reads the
            // move range from it.
            yield return _rangeCache.ComputeCacheMoveOnly(agent);
            if (TryGetPath(agent, out PathContext path) && agent.CanWalk(path))
            {
                yield return path.Focus();
                yield return MoveToExitZone(path);
            }
            else
            {
                // consume any movement 
                agent.SetMovementActionPoints(0);
            }
        }

        private IEnumerator MoveToExitZone(PathContext path)
        {
            CharacterInstance agent = path.Owner;
            yield return agent.SetPath(path);
            yield return _pathPostProcess.PostProcess(path);
            agent.SetMovementActionPoints(0);

            // try next room ? 
            yield return _flow.TryRevealNextRoom();
        }

        // try get path with a valid target
        private bool TryGetPath(CharacterInstance agent, out PathContext path)
        {
            // The direct attempt goes through the list overload, using the exit zone nodes as
            // targets.
            if (TryGetPath(agent, _flow.TacticMap.ExitZone, out path) is false)
            {
                using (var targets = PoolableDictionary<Node, int>.Pool())
                using (var nearest = PoolableList<Node>.Pool())
                {

                    if (_rangeCache.TryGetRange(agent, out UnitRange range) is false)
                    { return false; }

                    foreach (Node exitNode in _flow.TacticMap.ExitZone)
                    {
                        // For each exit node, this takes the nearest node the agent can reach
                        // within its move range.
                        var closest = agent.CurrentNode.GetClosestInRange(exitNode, range.moveNodes);
                        if (closest != null)
                        {
                            // If two exit nodes share the same closest reachable node, the later
                            // exit node's distance overwrites the earlier one.
                            targets.Dictionary[closest] = exitNode.Distance(closest); // distance between exit node and closest target is our ref
                        }

                        // A node reached from several exit nodes is listed once, so the sort
                        // compares each candidate a single time.
                        nearest.List.AddNotNullNoDuplicate(closest);
                    }

                    // Candidates are sorted by ascending distance to their exit node.
                    nearest.List.Sort(delegate (Node a, Node b)
                    {
                        return Compare(targets.Dictionary, a, b);
                    });


                    nearest.List.RemoveOutstideRange(0, 0);
                    // An empty candidate list gives no closest target, so this returns false and
                    // the caller spends the movement.
                    return TryGetPath(agent, nearest.List, out path);
                }
            }

            return true;
        }

        private int Compare(Dictionary<Node, int> distances, Node a, Node b)
        {
            // Both nodes are always keys here, since a node enters the list only when it was also
            // stored in the dictionary.
            if (distances[a] < distances[b]) return -1;
            if (distances[a] > distances[b]) return 1;

            return 0;
        }


        private bool TryGetPath(CharacterInstance agent, List<Node> targets, out PathContext path)
        {
            TacticMapGraph tacticMap = _flow.TacticMap;
            Node closestTarget = null;
            int pathCost = int.MaxValue;
            foreach (Node target in targets)
            {
                var currentPath = _pathFactory.GetPath(tacticMap, agent, target); // already compute walk within max distance
                if (currentPath != null && currentPath.Distance > 0) // distance is 0 if we are blocked
                {
                    // Only a strictly lower cost replaces the current pick, so ties keep the
                    // earlier target. For example, costs 7, 5 and 5 choose the second target.
                    if (closestTarget is null || pathCost > currentPath.Cost)
                    {
                        closestTarget = currentPath.Target;
                        pathCost = currentPath.Cost;
                    }
                }
            }

            if (closestTarget != null) // we are supposed to have a path since we are trying to getit from a reachable node
            {
                // The path to the chosen target is requested again and then trimmed before it is
                // returned.
                path = _pathFactory.GetPath(tacticMap, agent, closestTarget);
                path?.Trim();
            }
            else
            {
                path = null;
            }

            return path != null;
        }
    }
}
