/*
 * Holds while the player still has something to do. Any selectable character that can be revived
 * with an extra coin makes it true at once. Otherwise the tactic map decides from the whole
 * selectable list. An empty list skips the revive loop and leaves the answer to the map.
 */
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using Values;
using Rentetor.ValleLia.TacticMap.Damage;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "HasAvailableActionsCondition.asset", menuName = "Rentetor/HasAvailableActionsCondition")]
    class HasAvailableActionsCondition : FsmCondition
    {
        [SerializeField] private CharacterInstanceList _selectableCharacters;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CanReviveComputer _canRevive;

        public override bool IsValid()
        {
            foreach (var character in _selectableCharacters.GetValue)
            {
                if(_canRevive.CanReviveWithExtraCoin(character))
                {
                    return true;
                }
            }
            return _flow.TacticMap.HasAvailableActions(_selectableCharacters.GetValue);
        }
    }
}
