/*
 * Decides whether the selected character can rescue a prisoner, either in general or at one node.
 * IsValidPrisoner accepts an unrescued prisoner that has a node when the unit can interact, the
 * distance is within _distanceRange, and the signed elevation delta is within _elevationRange. The
 * general check scans all map prisoners and stops at the first match, while the node check looks
 * up the prisoner on that node.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(CanRescuePrisoner), menuName = "ValleLia/TacticMap/Flow/" + nameof(CanRescuePrisoner))]
    public class CanRescuePrisoner : CanInteractCondition
    {
        [SerializeField] TacticMapFlowManager _flow;
        [SerializeField] Vector2Int _distanceRange = new(0, 1);
        [SerializeField] Vector2Int _elevationRange = new(0, 0);
        
        public override bool IsValid()
        {
            var instance = _selectedCharacter.Object;
            if(_flow.TacticMap == null || instance == null || instance.Vehicle != null) return false;
            return TryFillWithValidPrisoners(instance, null);
        }

        internal override bool IsValid(Node node)
        {
            var instance = _selectedCharacter.SafeGetObject();
            // A unit in a vehicle cannot rescue. A null unit passes this line and is then rejected
            // inside IsValidPrisoner.
            if(!instance.IsNull() && instance.Vehicle != null) return false;
            return TryGetValidPrisoner(instance, node, out _);
        }

        public bool IsValidPrisoner(CharacterInstance unit, PrisonerInstance pow)
        {
            if(unit.IsNull() || unit.CurrentNode == null || !unit.CanInteract() || pow == null || pow.Rescued || pow.CurrentNode == null)
                return false;

            var currentNodeUnit = unit.CurrentNode;
            var currentNodeMission = pow.CurrentNode;
            var distance = currentNodeUnit.Distance(currentNodeMission);
            
            if(!_distanceRange.IsInRange(distance))
                return false;
            
            // Unlike the vehicle checks, the delta keeps its sign and is bounded by a fixed range
            // rather than a climb characteristic. This means going up and going down can be
            // allowed differently.
            var deltaY = currentNodeUnit.ElevationDeltaTo(currentNodeMission);
            return _elevationRange.IsInRange(deltaY);
        }
        
        bool TryFillWithValidPrisoners(CharacterInstance unit, List<PrisonerInstance> pows)
        {
            var result = false;

            using var prisonerInstances = _flow.TacticMap.Prisoners.Pool();
            foreach(var pow in prisonerInstances.List)
            {
                if(!IsValidPrisoner(unit, pow)) continue;
                
                // A null list means the caller wants only a yes or no answer, so the first valid
                // prisoner ends the scan.
                if(pows == null) return true;
                
                result = true;
                pows.Add(pow);
            }

            return result;
        }

        bool TryGetValidPrisoner(CharacterInstance unit, Node node, out PrisonerInstance pow)
            => _flow.TacticMap.TryFindPrisoner(node, out pow) && IsValidPrisoner(unit, pow);
    }
}
