/*
 * Records the direction a unit faces when it gains the vigilance status, and lets other code read
 * it through HasVigilance. Gaining any status in the cancel list switches vigilance off. Removing
 * vigilance forgets the stored direction. The direction map is created lazily and keyed by unit
 * instance.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Sirenix.Utilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "TripEmUpVigilanceComputer", menuName = "ValleLia/Statuses/TripEmUpVigilanceComputer")]
    internal class TripEmUpVigilanceComputer : StatusComputer
    {
        [SerializeField] private Status _status;
        [SerializeField] private List<Status> _cancel;
        
        private Dictionary<CharacterInstance, EDirection> _vigilanceDirections;

        private Dictionary<CharacterInstance, EDirection> VigilanceDirections =>
            _vigilanceDirections ??= new Dictionary<CharacterInstance, EDirection>(10);


        public bool HasVigilance(CharacterInstance unit, out EDirection direction)
        {
            return VigilanceDirections.TryGetValue(unit, out direction);
        }
        
        protected override void Add(CharacterInstance unit, Status status)
        {
            if (status == _status)
            {
                // The indexer overwrites any earlier entry, so regaining vigilance records the
                // current facing.
                VigilanceDirections[unit] = unit.CurrentDirection;
            }
            else if (_cancel.Contains(status))
            {
                // A cancel status turns vigilance off on the unit; the cancel status itself stays
                // in place.
                unit.AddStatus(_status, false);
            }
        }

        protected override void Remove(CharacterInstance unit, Status status)
        {
            if (status == _status)
            {
                // SafeRemove is used because the unit may have no stored direction.
                VigilanceDirections.SafeRemove(unit);
            }
        }
    }
}
