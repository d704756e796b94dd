/*
 * Tutorial condition that holds when the selected character can still move while at least one
 * other member of the player party cannot. It is false if nothing is selected or if the selected
 * character cannot move.
 */
using Rentetor.Tools;
using Rentetor.Tools.Tutorials;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Tutorials
{
	[CreateAssetMenu(fileName = "MomentumTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/MomentumTutorialCondition")]
	internal class MomentumTutorialCondition : TutorialCondition
	{
		[SerializeField] private CharacterParty _playerParty;
		[SerializeField] private CharacterInstanceReference _selectedCharacter;

		protected override bool Compute()
		{
			CharacterInstance character = _selectedCharacter.SafeGetObject();
			if (character.IsNull() || !character.CanMove()) return false;

			foreach (CharacterInstance instance in _playerParty.AllInstances)
			{
				// The selected character is skipped, so it is compared only with the other
				// members.
				if (instance == character) continue;
				if (!instance.CanMove())
				{
					return true;
				}
			}

			return false;
		}
	}
}
