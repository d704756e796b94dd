/*
 * Base for interaction conditions that share a selected-character reference and add a per-node
 * check, used when a specific node is targeted.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public abstract class CanInteractCondition : FsmCondition
    {
        [SerializeField] protected CharacterInstanceReference _selectedCharacter;

        internal abstract bool IsValid(Pathfinding.Node node);
    }
}
