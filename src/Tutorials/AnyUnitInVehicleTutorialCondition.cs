/*
 * Tutorial condition that holds once any instance of the assigned party is in a vehicle. The loop
 * stops at the first match, and an empty party gives false.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "AnyUnitInVehicleTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/AnyUnitInVehicleTutorialCondition")]
    internal class AnyUnitInVehicleTutorialCondition : TutorialCondition
    {
        [SerializeField] private CharacterParty _party;

        protected override bool Compute()
        {
            foreach (var instance in _party.Instances)
                if (instance.IsInVehicle())
                    return true;

            return false;
        }
    }
}
