/*
 * Tutorial condition that is met as soon as any instance in the assigned party is covered on the
 * flow manager's current tactic map. The loop stops at the first covered instance, and an empty
 * party gives false.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "AnyCharacterCoverTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/AnyCharacterCoverTutorialCondition")]
    internal class AnyCharacterCoverTutorialCondition : TutorialCondition
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private CharacterParty _party;

        protected override bool Compute()
        {
            foreach (var instance in _party.Instances)
                if (_flow.TacticMap.IsCovered(instance))
                    return true;

            return false;
        }
    }
}
