/*
 * Tutorial condition that holds when the referenced mission sheet is the expected one. It is false
 * when the reference holds no mission, even if the expected mission is also empty.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.Tools;
using Rentetor.Tools.Tutorials;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "MissionSheetTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/MissionSheetTutorialCondition")]
	internal class MissionSheetTutorialCondition : TutorialCondition
	{
		[SerializeField] private MissionSheetReference _mission;
		[SerializeField] private MissionSheet _expectedMission;

		protected override bool Compute()
		{
			MissionSheet mission = _mission.SafeGetObject();
			if (mission.IsNull()) return false;

			return mission == _expectedMission;
		}
	}
}
