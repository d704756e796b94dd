/*
 * FSM condition that passes when a character is selected and reports it can use a special action.
 * A null selection fails without calling CanUseSpecialAction.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(CanPerformSpecialAction), menuName = "ValleLia/TacticMap/Flow/" + nameof(CanPerformSpecialAction))]
    class CanPerformSpecialAction : FsmCondition
    {
        [SerializeField] CharacterInstanceReference _selectedCharacter;

        public override bool IsValid()
            => _selectedCharacter.Object.IsNotNull()
            && _selectedCharacter.Object.CanUseSpecialAction();
    }
}
