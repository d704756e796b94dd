/*
 * Condition for confirming a target of a target-picking interactible. It passes when the shared
 * context exists and can validate, and a node counts only if it is among the context's valid
 * targets.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(CanUseTargettingInteractible), menuName = "ValleLia/TacticMap/Flow/" + nameof(CanUseTargettingInteractible))]
    public class CanUseTargettingInteractible : CanInteractCondition
    {
        [SerializeField] InteractibleContextReference _context;

        public override bool IsValid()
            => _context.HasValue
               && _context.Object.CanValidate();

        internal override bool IsValid(Pathfinding.Node node)
        {
            var selectedCharacter = _selectedCharacter.SafeGetObject();
            // A missing character, or one inside a vehicle, marks no node.
            if(selectedCharacter.IsNull() || selectedCharacter.IsInVehicle()) return false;

            return _context.HasValue 
                   && _context.Object.ValidTargets.Contains(node);
        }
    }
}
