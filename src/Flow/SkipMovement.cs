/*
 * A button that lets the selected character give up moving. It is available only while that
 * character can move, and a click spends a movement point before the base click handling runs.
 */
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
public class SkipMovement : ButtonStateActivator
{
    [SerializeField] private CharacterInstanceReference _selectedCharacter;

    protected override bool AdditionalCheckForCanBeActivated()
    {
        return base.AdditionalCheckForCanBeActivated() && _selectedCharacter.Object != null && _selectedCharacter.Object.CanMove();
    }

    protected override void OnClick()
    {
        // No null check here; the activation check has already required a selected character.
        _selectedCharacter.Object.ConsumeMovementPoint();
        base.OnClick();
    }
}
}
