/*
 * Starts the mission on the configured tilemap graph by returning the flow manager's coroutine
 * directly as this transition's run.
 */
using System.Collections;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class StartMission : TransitionView
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private TilemapGraph _graph;

        protected override IEnumerator GetRun()
        {
            return _flow.StartMission(_graph);
        }
    }
}
