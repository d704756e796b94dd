/*
 * Feeds the area-of-effect pattern of a prop's tile into an AoEPatronView and flags whether the
 * pattern is non-empty.
 */
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Weapons.UI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropAoeView : PropUiElement
    {   
        [SerializeField] BoolTarget _hasAoeTarget;
        [SerializeField] ModuleParameter _aoeParameter;
        [SerializeField] AoEPatronView _view;

        //----------------------------------------------------------------------------------------------------

        protected override void SetUp(Prop instance)
        {
            // When instance is null, or Safe() yields null for the tile, patron stays null. The
            // flag then turns false, and the view is still given Setup with null instead of being
            // skipped.
            var patron = instance?.Tile.Safe()?.GetPatronValue(_aoeParameter);
            _hasAoeTarget.SafeSetValue(!patron.IsNullOrEmpty());

            _view.Safe()?.Setup(patron);
        }

        //----------------------------------------------------------------------------------------------------

        bool ValidatePatron(ModuleParameter moduleParameter) => moduleParameter == null || moduleParameter.Type == EModuleParameterType.EPatron;
    }
}
