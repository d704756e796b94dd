using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    class EndMissionExitTurn : StateActivator
    {
        [SerializeField] private MissionObjectiveEvaluator _evaluator;

        /// <summary>
        /// Fires as soon as the mission has any outcome other than OnGoing.
        /// </summary>
        protected override bool TryAutomaticActivation()
        {
            return _evaluator.GetMissionStatus() != EMissionStatus.OnGoing;
        }
    }
}
