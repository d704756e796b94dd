/*
 * Writes the descriptor's text for a weapon's area-of-effect pattern into a text field.
 */
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    /// <summary>
    ///     Displays the type of an instance's aoe.
    /// </summary>
    internal class WeaponInstanceAOEView : WeaponInstanceUiElement
    {
        [SerializeField] private RentetorText _text;
        [SerializeField] private AoEPatronDescriptor _descriptor;


        protected override void SetUp(WeaponInstance instance)
        {
            // A null weapon does not clear the text, so the previous description stays.
            if (instance == null)
                return;

            var aoe = instance.Aoe;
            var description = _descriptor.GetDescription(aoe);

            _text.SafeSetText(description.Description);
        }
    }
}
