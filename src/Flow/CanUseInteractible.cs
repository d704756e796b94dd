/*
 * Decides whether the selected character can use an interactible prop, either in general or at one
 * node. Candidates come from the map already filtered by distance from the unit's node.
 * IsValidInteractible then requires an active, activatable prop whose origin lies within
 * _distanceRange and _elevationRange. The node overload finds the prop on the node with
 * TryFindPropModule before applying the same test.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(CanUseInteractible), menuName = "ValleLia/TacticMap/Flow/" + nameof(CanUseInteractible))]
    public class CanUseInteractible : CanInteractCondition
    {
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] Vector2Int _distanceRange = new(0, 1);
        [SerializeField] Vector2Int _elevationRange = new(0, 0);
        
        public override bool IsValid()
        {
            var instance = _selectedCharacter.Object;
            // Units that are in a vehicle or unable to interact fail before the map is queried.
            if(_flow.TacticMap == null || instance == null || instance.Vehicle != null || !instance.CanInteract()) return false;
            return TryFillWithValidInteractibles(instance, null);
        }

        internal override bool IsValid(Node node)
        {
            var instance = _selectedCharacter.SafeGetObject();
            if(instance.IsNull() || instance.IsInVehicle()) return false;
            return TryGetValidInteractible(instance, node, out _);
        }

        public bool IsValidInteractible(CharacterInstance unit, Interactible interactible)
        {
            if(unit.IsNull() || unit.CurrentNode == null || !unit.CanInteract() || interactible == null || !interactible.CanBeActivated || !interactible.Active)
                return false;

            var currentNodeUnit = unit.CurrentNode;
            // Distance and signed elevation are both measured to the prop's Origin node.
            var currentNodeMission = interactible.Origin;
            var distance = currentNodeUnit.Distance(currentNodeMission);
            
            if(!_distanceRange.IsInRange(distance))
                return false;
            
            var deltaY = currentNodeUnit.ElevationDeltaTo(currentNodeMission);
            return _elevationRange.IsInRange(deltaY);
        }
        
        bool TryFillWithValidInteractibles(CharacterInstance unit, List<Interactible> interactibles)
        {
            var result = false;

            using var interactiblePool = PoolableList<Interactible>.Pool();
            // IsValidInteractible repeats the distance test, and a prop returned here must still
            // pass the elevation range, activity and activation checks.
            _flow.TacticMap.FillInteractibleInRange(unit.CurrentNode, _distanceRange, interactiblePool.List);
            foreach(var interactible in interactiblePool.List)
            {
                if(!IsValidInteractible(unit, interactible)) continue;
                
                // With a null list, the first valid prop returns true, and the using statement
                // still disposes the pooled list.
                if(interactibles == null) return true;
                
                result = true;
                interactibles.Add(interactible);
            }

            return result;
        }

        bool TryGetValidInteractible(CharacterInstance unit, Node node, out Interactible interactible)
            => _flow.TacticMap.TryFindPropModule(node, out interactible) && IsValidInteractible(unit, interactible);
    }
}
