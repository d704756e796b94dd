/*
 * FSM condition that passes when the evaluator's current mission status equals the status set on
 * this asset. Each asset instance therefore watches one status, such as Victory.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(MissionStatusCondition), menuName = "ValleLia/TacticMap/Flow/" + nameof(MissionStatusCondition))]
    class MissionStatusCondition : FsmCondition
    {
        [SerializeField] MissionObjectiveEvaluator _evaluator;
        [SerializeField] EMissionStatus _status;
        
        public override bool IsValid()
        {
            var status = _evaluator.GetMissionStatus();
            return _status == status;
        }
    }
}
