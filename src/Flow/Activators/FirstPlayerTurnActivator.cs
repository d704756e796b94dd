/*
 * Activates its state automatically only while the flow manager reports that the flow has not
 * started.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow.Activators
{
    public class FirstPlayerTurnActivator : StateActivator
    {
        [SerializeField] private TacticMapFlowManager _flow;

        protected override bool TryAutomaticActivation()
        {
            return _flow.HasStarted == false;
        }
    }
}
