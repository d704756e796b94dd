/*
 * Tutorial condition that reads the flow manager's current tactic map and returns its
 * HasCancelLastMovement result directly. It therefore holds exactly when that map reports a last
 * movement it can cancel.
 */
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "HasCancelMoveTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/HasCancelMoveTutorialCondition")]
    internal class HasCancelMoveTutorialCondition : TutorialCondition
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;

        protected override bool Compute()
        {
            TacticMapGraph tacticMap = _flow.TacticMap;
            return tacticMap.HasCancelLastMovement();
        }
    }
}
