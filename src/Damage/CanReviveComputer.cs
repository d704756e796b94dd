/*
 * Decides whether a unit can come back after death. CanReviveAfterDeath accepts a unit when the
 * bullet-proof post-processor allows it, when the strategic asset extra coin applies, or when any
 * listed revive rule agrees. These are checked in that order and the first success returns.
 * CanRevive and CanReviveWithExtraCoin first reject units that are still alive.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(CanReviveComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(CanReviveComputer))]
    public class CanReviveComputer : RentetorScriptableObject
    {
        [SerializeField] private BulletProofPostProcessor _bulletProofPostProcessor;
        
        [SerializeField, Header("Strategic Asset Extra Coin")] private ReinforcementTacticMapContext _reinforcement;
        [SerializeField] private CharacterList _playerCharacters;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private List<CanReviveBaseComputer> _computers;
        
        public bool CanReviveAfterDeath(CharacterInstance unit)
        {
            if (unit.IsNull())
            {
                return false;
            }
            
            if (_bulletProofPostProcessor.CanRevive(unit) || CanReviveWithExtraCoinAfterDeath(unit))
            {
                return true;
            }
            
            foreach (var computer in _computers)
            {
                if(computer.CheckCanRevive(unit))
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanRevive(CharacterInstance unit)
        {
            // Null and living units return false before any revive source is checked.
            if (unit.IsNull() || unit.Alive)
            {
                return false;
            }

            return CanReviveAfterDeath(unit);
        }
        
        /// <summary>
        /// Same as <see cref="CanReviveAfterDeath(CharacterInstance)"/>, but only relative to the strategic asset extra coin
        /// </summary>
        public bool CanReviveWithExtraCoinAfterDeath(CharacterInstance unit)
        {
            // The extra coin covers only units that are in the player party and are not assists.
            // Their sheet must also be in the player character list, and the reinforcement context
            // must have points above zero.
            if (unit.IsNull() || !_playerParty.AllInstances.Contains(unit) || _playerParty.IsAssist(unit))
            {
                return false;
            }
            
            return _playerCharacters.Contains(unit.Sheet) && _reinforcement.GetActualPoints() > 0;
        }

        public bool CanReviveWithExtraCoin(CharacterInstance unit)
        {
            if (unit.Alive)
            {
                return false;
            }

            return CanReviveWithExtraCoinAfterDeath(unit);
        }
    }
}
