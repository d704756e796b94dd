/*
 * Enables the attack button only when a character is selected that has no movement left but can
 * still attack, and the machine is not already in the state this button requests.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
public class AttackButtonActivator : ButtonStateActivator
{
    [SerializeField] private CharacterInstanceReference _selectedCharacter;

    protected override bool AdditionalCheckForCanBeActivated()
    {
        return base.AdditionalCheckForCanBeActivated() &&
               _selectedCharacter.Object != null &&
               !_selectedCharacter.Object.CanMove() &&
               _selectedCharacter.Object.CanAttack() &&
               !IsCurrentStateRequestedState();
    }
}
}
