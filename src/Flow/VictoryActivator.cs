/*
 * State activator that fires automatically once the mission evaluator reports Victory.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    class VictoryActivator : StateActivator
    {
        [SerializeField] MissionObjectiveEvaluator _evaluator;
        
        protected override bool TryAutomaticActivation()
            => _evaluator.GetMissionStatus() == EMissionStatus.Victory;
    }
}
