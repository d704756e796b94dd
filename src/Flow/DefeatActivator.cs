/*
 * Activates its state automatically only when the mission objective evaluator reports a defeat.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
class DefeatActivator : StateActivator
{
    [SerializeField] private MissionObjectiveEvaluator _evaluator;

    protected override bool TryAutomaticActivation()
    {
        return _evaluator.GetMissionStatus() == EMissionStatus.Defeat;
    }
}
}
