/*
 * FSM condition that passes only when a character is selected and that character reports it can
 * attack. A null selection fails before CanAttack is called.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(CanAttack), menuName = "ValleLia/TacticMap/Flow/" + nameof(CanAttack))]
    class CanAttack : FsmCondition
    {
        [SerializeField] CharacterInstanceReference _selectedCharacter;

        public override bool IsValid()
            => _selectedCharacter.Object.IsNotNull()
            && _selectedCharacter.Object.CanAttack();
    }
}
