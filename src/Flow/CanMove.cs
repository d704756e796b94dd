/*
 * FSM condition that compares the selected character's CanMove result with _expectedCanMove, so
 * one class can test either "can move" or "cannot move". With no selection it fails in both
 * settings.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(CanMove), menuName = "ValleLia/TacticMap/Flow/" + nameof(CanMove))]
    public class CanMove : FsmCondition
    {
        [SerializeField] bool _expectedCanMove = true;
        [SerializeField] CharacterInstanceReference _selectedCharacter;

        public override bool IsValid()
            => _selectedCharacter.Object != null
            && _expectedCanMove == _selectedCharacter.Object.CanMove();
    }
}
