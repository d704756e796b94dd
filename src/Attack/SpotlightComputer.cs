/*
 * Finds the unit that invoked the spotlight status on a given unit. The tracked status source is
 * tried first; failing that, the first player-party unit holding any spotlight ability is
 * returned. A null unit, or one without the status, yields false.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "SpotlightComputer", menuName = "ValleLia/TacticMap/Attack/SpotlightComputer")]
    internal class SpotlightComputer : RentetorScriptableObject
    {
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private Status _status;
        [SerializeField] private UnitsTrackedData _unitsData;
        [SerializeField] private List<Ability> _spotlights;
        
        public bool TryGetSpotlightInvoker(CharacterInstance unit, out CharacterInstance invoker)
        {
            invoker = null;
            if (unit.IsNull() || !unit.HasStatus(_status))
            {
                return false;
            }
            
            // version with tracker
            if (_unitsData.TryGetStatusSource(unit, _status, out invoker) 
                && invoker != unit)
            {
                // A tracked source equal to the unit itself is rejected and falls through to the
                // party scan.
                return true;
            }

            // version without tracker.
            foreach (var playerUnit in _playerParty.Instances)
            {
                // Party order decides which unit is returned when several hold a spotlight
                // ability.
                if (!playerUnit.HasAnyAbility(_spotlights))
                {
                    continue;
                }
            
                invoker = playerUnit;
                return true;
            }
            
            return false;
        }
    }
}
