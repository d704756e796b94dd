/*
 * Sets a link trigger's link to the id of a unit-weapon context built from the weapon and its
 * owner, or the selected character when there is one; no weapon clears the link.
 */
using Rentetor.Tools.GUI.Popups;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponPopupTrigger : WeaponInstanceUiElement
    {
        [SerializeField] private LinkTrigger _trigger;
        [SerializeField] private CharacterInstanceReference _selectedCharacter;

        /// <summary>
        /// One context is reused and overwritten on every setup.
        /// </summary>
        private WeaponInstanceContext Context => _context ??= new WeaponInstanceContext();
        private WeaponInstanceContext _context;

        protected override void SetUp(WeaponInstance instance)
        {
            if (instance == null)
            {
                _trigger.SetLink(null);
                return;
            }

            CharacterInstance character = instance.Owner;
            // Example: a weapon owned by A shown while B is selected links with B's id and the
            // weapon's slot.
            if (_selectedCharacter != null && _selectedCharacter.Object != null)
                character = _selectedCharacter.Object;

            Context.unit = character;
            Context.weapon = instance;

            _trigger.SetLink(Context.UniqueId);
        }
    }
}
