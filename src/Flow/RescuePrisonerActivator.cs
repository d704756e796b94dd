/*
 * Offers the rescue button when a character is selected, is not in a vehicle and the tactic map
 * finds a prisoner within range 1 of that character's current node. The base check runs first, and
 * a missing map or character fails the check. This activator sets no icon.
 */
using System;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using Rentetor.ValleLia.Vehicles;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Rentetor.ValleLia.TacticMap.Props;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [Obsolete("Use the CanRescuePrisoner class instead with InteractController")]
    class RescuePrisonerActivator : LButtonStateActivator
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private TacticMapFlowManager _flow;

        protected override bool AdditionalCheckForCanBeActivated()
        {
            if(!base.AdditionalCheckForCanBeActivated()) return false;

            if(_flow.TacticMap == null || _selectedCharacter.Object == null || 
               _selectedCharacter.Object.Vehicle != null)
            {
                return false;
            }

            var result = _flow.TacticMap.GetPrisonerInRange(_selectedCharacter.Object.CurrentNode, 1);
            return result != null;
        }
    }
}
