/*
 * Takes the selected character out of its current vehicle onto the selected node. The node
 * selection is cleared once read, and the vehicle's bonuses are removed before the exit.
 */
using System.Collections;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class PerformExitVehicle : TransitionView
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private NodeReference _selectedNode;
        [SerializeField] private ApplyVehicleBonuses _applyBonuses;

        protected override IEnumerator GetRun()
        {
            CharacterInstance unit = _selectedCharacter.Object;
            VehicleInstance vehicle = unit.Vehicle;
            Node node = _selectedNode.SafeGetObject();
            _selectedNode.SafeSetObject(null);

            // Bonuses change before the exit, the reverse of PerformEnterVehicle's order, while
            // the unit is still in its vehicle.
            yield return _applyBonuses.SetBonuses(unit, vehicle, false);
            yield return _flow.TacticMap.PerformExitVehicle(unit, node);

            yield return null;
        }
    }
}
