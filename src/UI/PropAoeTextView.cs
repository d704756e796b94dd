/*
 * Shows the area-of-effect pattern of a prop's tile as text and flags whether a pattern exists.
 * The pattern is read from the tile through the configured ModuleParameter. It is then passed to
 * an AoEPatronDescriptor, whose Description fills the text.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropAoeTextView : PropUiElement
    {
        [SerializeField] BoolTarget _hasAoeTarget;
        [SerializeField] ModuleParameter _aoeParameter;
        [SerializeField] TextMeshProUGUI _text;
        [SerializeField] AoEPatronDescriptor _descriptor;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            // With no prop or no tile, the flag is cleared and the text is set to null, so the
            // text and flag from a previous prop are not left showing.
            if (instance == null || instance.Tile.IsNull())
            {
                _hasAoeTarget.SafeSetValue(false);
                _text.SafeSetText(null);
                return;
            }
            
            var patron = instance.Tile.GetPatronValue(_aoeParameter);
            _hasAoeTarget.SafeSetValue(!patron.IsNullOrEmpty());
            
            // Called even when the pattern is empty, so the text then shows whatever the
            // descriptor returns for that pattern.
            var description = _descriptor.GetDescription(patron);
            _text.SafeSetText(description.Description);
        }

        //----------------------------------------------------------------------------------------------------

        bool ValidatePatron(ModuleParameter moduleParameter) => moduleParameter == null || moduleParameter.Type == EModuleParameterType.EPatron;
    }
}
