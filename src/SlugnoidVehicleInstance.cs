/*
 * Adds two charges, read from characteristics, to the base fuel cost of a path: each jump costs
 * its per-node value times the number of nodes jumped over, and each climb costs its per-level
 * value times the climb's delta.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class SlugnoidVehicleInstance : VehicleInstance
    {
        [SerializeField] private Characteristic _fuelHorizontalJumpOverConsumption;
        [SerializeField] private Characteristic _fuelVerticalClimbConsumption;

        protected override int GetPathFuelConsumption(PathContext path)
        {
            return base.GetPathFuelConsumption(path) + 
                   GetAllJumpsFuelCost(path, GetValue(_fuelHorizontalJumpOverConsumption)) +
                   GetAllClimbsFuelCost(path, GetValue(_fuelVerticalClimbConsumption));
        }

        private int GetAllJumpsFuelCost(PathContext path, int deltaCost)
        {
            int cost = 0;

            foreach (Jump jump in path.Jumps)
            {
                cost += GetJumpFuelCost(jump, deltaCost);
            }
            
            return cost;
        }
        
        private int GetJumpFuelCost(Jump jump, int deltaCost)
        {
            // A jump from index 2 to 5 passes over nodes 3 and 4, so the length is 2; at 3 fuel
            // per node it costs 6.
            int jumpedOverLength = jump.to - jump.from - 1;
            
            return deltaCost * jumpedOverLength;
        }
        
        private int GetAllClimbsFuelCost(PathContext path, int deltaCost)
        {
            int cost = 0;

            foreach (Climb climb in path.Climbs)
            {
                cost += GetClimbFuelCost(climb, deltaCost);
            }
            
            return cost;
        }
        
        private int GetClimbFuelCost(Climb climb, int deltaCost)
        {
            // A climb with delta 2 at 4 fuel per step adds 8.
            int length = climb.delta;
            
            return deltaCost * length;
        }
    }
}
