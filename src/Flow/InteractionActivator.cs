/*
 * Offers an interaction button when the selected character is not in a vehicle, an interactible
 * that CanBeActivated lies within range 1 of its current node, and the character may interact. The
 * activation check stores the interactible it found, and SetCanActivate shows that interactible's
 * icon, or null when none is stored.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [System.Obsolete("Use the CanUseInteractible class instead with InteractController")]
    public class InteractionActivator : LButtonStateActivator
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private SpriteTarget _icon;

        private Interactible _interactible;

        protected override void SetCanActivate ( bool toggle )
        {
            base.SetCanActivate ( toggle );
            _icon.SafeSetValue(_interactible?.Icon);
        }

        protected override bool AdditionalCheckForCanBeActivated()
        {
            if(!base.AdditionalCheckForCanBeActivated()) return false;

            if(_flow.TacticMap == null || _selectedCharacter.Object == null || 
               _selectedCharacter.Object.Vehicle != null)
            {
                return false;
            }

            // Searches with the character's current node as centre and a range of 1. The result is
            // kept for SetCanActivate.
            _interactible = _flow.TacticMap.GetInteractibleInRange(_selectedCharacter.Object.CurrentNode, 1);
            return _interactible != null && _interactible.CanBeActivated && _selectedCharacter.Object.CanInteract();
        }
    }
}
