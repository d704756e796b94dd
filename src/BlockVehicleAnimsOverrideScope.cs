/*
 * Ties a vehicle's animation-override block to a pooled, disposable scope: Pool turns the block on
 * for a non-null vehicle, ResetElement lifts it and forgets the vehicle, and Dispose hands the
 * scope back to StaticPooler, so a using block around Pool bounds how long the block lasts.
 */
using System;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
    public class BlockVehicleAnimsOverrideScope : IPoolable, IDisposable
    {
        private VehicleInstance _vehicle;

        public static BlockVehicleAnimsOverrideScope Pool(VehicleInstance vehicle)
        {
            BlockVehicleAnimsOverrideScope scope = StaticPooler<BlockVehicleAnimsOverrideScope>.Get();
            scope._vehicle = vehicle;
            
            if (vehicle.IsNotNull())
            {
                vehicle.BlockAnimsOverride(true);
            }
            
            return scope;
        }
        
        public void Prepare()
        {
            
        }

        public void ResetElement()
        {
            if (_vehicle.IsNotNull())
            {
                _vehicle.BlockAnimsOverride(false);
                _vehicle = null;
            }
        }

        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
