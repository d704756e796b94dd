/*
 * Writes a description of the area-of-effect pattern of the unit's equipped weapon into a text
 * field.
 */
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class WeaponAOEView : CharacterInstanceUiElement
    {
        [SerializeField] private TextMeshProUGUI _text;
        [Space]
        [SerializeField] private AoEPatronDescriptor _descriptor;

        protected override void SetUp(CharacterInstance instance)
        {
            // With no unit or no equipped weapon, the method returns and the text keeps its
            // previous content.
            if (instance == null || instance.EquippedWeapon == null) return;
            
            AoEPatron aoe = instance.EquippedWeapon.Aoe;
            AoEPatronDescription description = _descriptor.GetDescription(aoe);
                        
            _text.SafeSetText(description.Description);
        }
    }
}
