/*
 * Refills the shared spawn-point list with the map's player spawn nodes, or only empties it when
 * _clear is set.
 */
using System.Collections;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.FSM;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Flow
{

    public class SetupPlayerSpawnPointsTransition : TransitionView
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private NodeListValue _spawnPoints;
        [SerializeField] private bool _clear;

        protected override IEnumerator GetRun()
        {
            // Cleared in both modes, so spawn points from earlier never remain.
            _spawnPoints.Clear();
            if (_clear)
            {
                yield break;
            }
            // The pooled collection is used only inside the using block, so its nodes are copied
            // into the shared list before the scope is disposed.
            using (_flow.TacticMap.PoolPlayerSpawns(out var playerSpawns))
            {
                foreach (var spawn in playerSpawns)
                {
                    _spawnPoints.Add(spawn);
                }
            }
        }
    }
}
