/*
 * Tutorial condition that holds once the player party reports that any of its members has died.
 */
using Rentetor.Tools.Tutorials;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Tutorials
{
	[CreateAssetMenu(fileName = "KOTutorialCondition.tutoCondition.asset", menuName = "Rentetor/Tutorials/KOTutorialCondition")]
	internal class KOTutorialCondition : TutorialCondition
	{
		[SerializeField] private CharacterParty _playerParty;
		protected override bool Compute() => _playerParty.HasAnyoneDied();
	}

}
