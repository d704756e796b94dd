/*
 * Poolable store of UnitRange objects keyed by character and by vehicle, tagged with a history log
 * entry. Its dictionaries are created on first access with room for 50 entries. Copy fills it with
 * pooled duplicates of another cache's ranges. ResetElement hands every range back to the
 * UnitRange pool before clearing.
 */
using Rentetor.Tools;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap.Path
{
    internal class RangeCache : IPoolable
    {
        Dictionary<CharacterInstance, UnitRange> _ranges;
        Dictionary<VehicleInstance, UnitRange> _vehicleRanges;
        public TacticMapHistory.LogEntry checksum;

        public Dictionary<CharacterInstance, UnitRange> Ranges => _ranges ??= new Dictionary<CharacterInstance, UnitRange>(50);
        public Dictionary<VehicleInstance, UnitRange> VehicleRanges => _vehicleRanges ??= new Dictionary<VehicleInstance, UnitRange>(50);


        public override string ToString()
        {
            return checksum?.ToString();
        }

        public void Copy(RangeCache cache, bool keepAliveOnly)
        {
            // Each range is copied into a fresh pooled instance instead of being shared, so
            // freeing one cache leaves the other's ranges intact; with keepAliveOnly, dead units
            // are left out.
            foreach(KeyValuePair< CharacterInstance, UnitRange > ranges in cache.Ranges)
            {
                if(keepAliveOnly && ranges.Key.Alive is false)
                    continue;

                UnitRange unitRange = StaticPooler<UnitRange>.Get();
                unitRange.Copy(ranges.Value);
                Ranges[ranges.Key] = unitRange;
            }

            foreach (KeyValuePair<VehicleInstance, UnitRange> ranges in cache.VehicleRanges)
            {
                if (keepAliveOnly && ranges.Key.Alive is false)
                    continue;

                UnitRange unitRange = StaticPooler<UnitRange>.Get();
                unitRange.Copy(ranges.Value);
                VehicleRanges[ranges.Key] = unitRange;
            }
        }

        public void ResetElement()
        {
            checksum = null;
            // Ranges are freed before the dictionaries are cleared, otherwise they would not go
            // back to the pool.
            foreach (UnitRange unitRange in Ranges.Values)
            {
                StaticPooler<UnitRange>.Free(unitRange);
            }
            foreach (UnitRange unitRange in VehicleRanges.Values)
            {
                StaticPooler<UnitRange>.Free(unitRange);
            }
            Ranges.Clear();
            VehicleRanges.Clear();
        }

        public void Prepare()
        {
        }
    }
}
