/*
 * Decides whether the selected character may leave its vehicle, and onto which nodes. Landing
 * nodes come from the map's available nodes and must be free, within _range of the vehicle's node,
 * and within the unit's vertical climb of it. IsValid needs the unit and the map to allow exiting
 * plus at least one landing node, while the node overload checks the single targeted node.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "CanExit", menuName = "ValleLia/TacticMap/Flow/CanExit")]
    class CanExitVehicle : CanInteractCondition
    {
        [SerializeField] Vector2Int _range = new(0, 1);
        [SerializeField] Characteristic _verticalClimb;
        [SerializeField] TacticMapFlowManager _flow;
        
        public override bool IsValid()
        {
            var instance = _selectedCharacter.SafeGetObject();
            if(instance == null) return false;
            
            return CanExit(instance) && TryGetValidNodes(instance, null);
        }

        /// <summary>
        /// For a single node, the node must be free and then reachable from the vehicle.
        /// </summary>
        internal override bool IsValid(Node node) => IsValidNode(node) && IsValidNode(_selectedCharacter.SafeGetObject(), node);

        public bool TryGetValidNodes(CharacterInstance unit, List<Node> nodes)
        {
            var result = false;
            using var nodePool = PoolableList<Node>.Pool();
            _flow.TacticMap.FillAllNodesAvailable(nodePool.List);
            foreach(var node in nodePool.List)
            {
                if(!IsValidNode(unit, node)) continue;
                
                // With a null list, the first valid node is enough to return true.
                if(nodes == null) return true;
                result = true;
                nodes.Add(node);
            }

            return result;
        }

        bool IsValidNode(Node node) => node != null && _flow.TacticMap.IsNodeFree(node);
        bool IsValidNode(CharacterInstance unit, Node node)
        {
            if(unit.IsNull() || unit.Vehicle.IsNull() || !unit.Vehicle.Alive || unit.Vehicle.CurrentNode == null || unit.CurrentNode == null)
                return false;

            // Distance and elevation are measured from the vehicle's node, not the unit's, so
            // landing is judged from where the vehicle stands.
            var currentNodeVehicle = unit.Vehicle.CurrentNode;
            var distance = currentNodeVehicle.Distance(node);
            
            if(!_range.IsInRange(distance))
                return false;

            var delta = currentNodeVehicle.ElevationDeltaTo(node);
            var verticalClimb = unit.GetCharacteristicValue(_verticalClimb);
            return Mathf.Abs(delta) <= verticalClimb;
        }

        bool CanExit(CharacterInstance unit)
        {
            if(!unit.CanExitVehicle()) return false;
            return _flow.TacticMap.CanExitVehicle(unit);
        }
    }
}
