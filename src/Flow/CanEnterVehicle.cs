/*
 * Decides whether the selected character may board a vehicle, both as a general FSM condition and
 * for one targeted node. The unit must first pass IsValidUser, then IsValidVehicle tests each
 * vehicle for occupancy, life, distance and climbable height. TryFillWithValidVehicle runs the
 * scan in two modes: with a null list it stops at the first match, and with a list it collects
 * every match for TryGetValidVehicle to filter by node.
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
    [CreateAssetMenu(fileName = nameof(CanEnterVehicle), menuName = "ValleLia/TacticMap/Flow/" + nameof(CanEnterVehicle))]
    public class CanEnterVehicle : CanInteractCondition
    {
        [SerializeField] CharacterParty _playerParty;
        [SerializeField] Status _mummyStatus;
        [SerializeField] Vector2Int _range = new(0, 1);
        [SerializeField] Characteristic _verticalClimb;
        [SerializeField] TacticMapFlowManager _flow;
        
        public override bool IsValid()
        {
            var instance = _selectedCharacter.Object;
            return TryFillWithValidVehicle(instance, null);
        }

        internal override bool IsValid(Node node)
        {
            var instance = _selectedCharacter.SafeGetObject();
            // The node overload also rejects units that the player party marks as assist.
            if(instance.IsNull() || _playerParty.IsAssist(instance)) return false;
            
            return TryGetValidVehicle(instance, node, out _);
        }

        public bool IsValidVehicle(CharacterInstance unit, VehicleInstance vehicle)
        {
            if(!IsValidUser(unit)) return false;

            // An occupied or dead vehicle can never be boarded.
            if(unit == null || vehicle == null || vehicle.Occupied || !vehicle.Alive)
                return false;

            var currentNodeUnit = unit.CurrentNode;
            var currentNodeVehicle = vehicle.CurrentNode;
            var distance = currentNodeUnit.Distance(currentNodeVehicle);
            
            if(!_range.IsInRange(distance))
                return false;

            // The absolute delta limits climbing up and dropping down alike. For example, a delta
            // of -2 with a climb value of 1 gives 2 > 1 and fails, while a delta of 1 passes.
            var delta = currentNodeUnit.ElevationDeltaTo(currentNodeVehicle);
            var verticalClimb = unit.GetCharacteristicValue(_verticalClimb);
            return Mathf.Abs(delta) <= verticalClimb;
        }

        bool TryFillWithValidVehicle(CharacterInstance unit, List<VehicleInstance> vehicles)
        {
            if(!IsValidUser(unit)) return false;
            
            var result = false;

            // The using statement disposes the pooled list even when the loop returns early.
            using var vehicleInstances = _flow.TacticMap.Vehicles.Pool();
            foreach(var vehicle in vehicleInstances.List)
            {
                if(!IsValidVehicle(unit, vehicle)) continue;
                
                // A null list means only existence matters, so the first valid vehicle ends the
                // scan.
                if(vehicles == null) return true;
                
                result = true;
                vehicles.Add(vehicle);
            }

            return result;
        }

        bool TryGetValidVehicle(CharacterInstance unit, Node node, out VehicleInstance vehicle)
        {
            using var vehiclePool = PoolableList<VehicleInstance>.Pool();
            if(!TryFillWithValidVehicle(unit, vehiclePool.List))
            {
                vehicle = null;
                return false;
            }

            foreach(var possibleVehicle in vehiclePool.List)
            {
                // Only a vehicle standing exactly on the requested node counts; valid vehicles
                // elsewhere are ignored.
                if(possibleVehicle.CurrentNode != node) continue;
                
                vehicle = possibleVehicle;
                return true;
            }

            vehicle = null;
            return false;
        }

        bool IsValidUser(CharacterInstance unit)
        {
            // A user needs a loaded map, a node to stand on, no current vehicle, no mummy status
            // and the ability to attack.
            if(_flow.TacticMap == null || unit.IsNull() || unit.CurrentNode == null || unit.Vehicle.IsNotNull() || unit.HasStatus(_mummyStatus) || !unit.CanAttack()) return false;
            return true;
        }
    }
}
