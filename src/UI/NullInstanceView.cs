/*
 * Switches between two canvas groups: the main group fades in when there is a unit and the other
 * fades in when there is none, so exactly one of them is asked to be visible.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class NullInstanceView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private CanvasFade _mainGroup;
        [SerializeField] private CanvasFade _nullInstanceGroup;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            _mainGroup.SafeFade(instance != null);
            _nullInstanceGroup.SafeFade(instance == null);
        }
        #endregion
    }
    // ************************************
}
