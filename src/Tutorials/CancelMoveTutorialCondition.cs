/*
 * Tutorial condition that holds only when the currently selected character can still attack and no
 * other party instance can. At that point the selected character is the only one left able to
 * attack.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.References;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "CancelMoveTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/CancelMoveTutorialCondition")]
    internal class CancelMoveTutorialCondition : TutorialCondition
    {
        [SerializeField] private CharacterParty _party;
        [SerializeField] private CharacterInstanceReference _selectedCharacter;

        protected override bool Compute()
        {
            CharacterInstance currentSelectedCharacter = _selectedCharacter.SafeGetObject();
            if (currentSelectedCharacter.IsNull())
                return false;

            if (!currentSelectedCharacter.CanAttack())
                return false;

            // The selected character itself is skipped by the inequality check. Any other instance
            // that can attack makes the condition false.
            foreach (CharacterInstance character in _party.Instances)
                if (currentSelectedCharacter != character 
                    && character.CanAttack())
                    return false;

            return true;
        }
    }
}
