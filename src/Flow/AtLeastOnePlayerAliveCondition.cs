/*
 * FSM condition that passes while the configured player party still has at least one actual player
 * unit alive.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(AtLeastOnePlayerAliveCondition), menuName = "ValleLia/TacticMap/Flow/" + nameof(AtLeastOnePlayerAliveCondition))]
    class AtLeastOnePlayerAliveCondition : FsmCondition
    {
        [SerializeField] CharacterParty _playerParty;

        public override bool IsValid()
        {
            // With no party assigned, the condition passes instead of blocking the transition.
            if(_playerParty.IsNull()) return true;
            
            return _playerParty.CountActualPlayerUnitsAlive() > 0;
        }
    }
}
