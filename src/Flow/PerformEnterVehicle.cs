/*
 * Moves the selected character into the vehicle on the selected node, then applies that vehicle's
 * bonuses to the unit. The node reference is cleared as soon as it is read, so the selection does
 * not carry over into the next transition.
 */
using System.Collections;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    internal class PerformEnterVehicle : TransitionView
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private NodeReference _selectedNode;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private ApplyVehicleBonuses _applyBonuses;

        protected override IEnumerator GetRun()
        {
            CharacterInstance unit = _selectedCharacter.Object;
            Node node = _selectedNode.SafeGetObject();
            _selectedNode.SafeSetObject(null);
            VehicleInstance vehicle = _flow.TacticMap.GetVehicle(node);

            // The unit enters first and the bonuses are set afterwards with true, where
            // PerformExitVehicle passes false.
            yield return _flow.TacticMap.PerformEnterVehicle(unit, vehicle);
            yield return _applyBonuses.SetBonuses(unit, vehicle, true);

            yield return null;
        }
    }
}
