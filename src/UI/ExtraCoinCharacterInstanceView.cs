/*
 * Offers the extra coin action on a character that can be revived. SetUp marks the unit revivable
 * when it is a corpse and the reinforcement context has more than zero points, and any
 * reinforcement update re-runs ResetCurrent. A button click writes the current unit into the
 * extra-coin target reference and then selects the extra coin special action.
 */
using Rentetor.Tools.GUI;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class ExtraCoinCharacterInstanceView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private ReinforcementTacticMapContext _reinforcement;
        [SerializeField] private BoolTarget _canRevive;
        [SerializeField] private LButton _button;

        [SerializeField] private CharacterInstanceReference _extraCoinTarget;
        [SerializeField] private SpecialActionProxyReference _selectedStrategicAsset;
        [SerializeField] private SpecialActionProxy _extraCoin;

        private System.Action _onReinforcementUpdateAction;
        private System.Action _onClickAction;
        #endregion

        //_properties
        #region Properties
        private System.Action OnReinforcementUpdateAction => _onReinforcementUpdateAction ??= ResetCurrent;
        /// <summary>
        /// Delegates are cached so that the same instances are passed when listeners are removed.
        /// </summary>
        private System.Action OnClickAction => _onClickAction ??= OnClick;
        #endregion

        //_methods
        #region Methods
        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            EventExtensions.Listen(_button, OnClickAction, toggle);
            _reinforcement.RegisterUpdateCallback(OnReinforcementUpdateAction, toggle);
        }

        protected override void SetUp(CharacterInstance instance)
        {
            bool canRevive = instance.IsCorpse();
            // Example: a corpse with 0 reinforcement points gives false; a corpse with 1 point
            // gives true; a living unit gives false whatever the points.
            canRevive &= _reinforcement.GetActualPoints() > 0;
            _canRevive.SafeSetValueIfChange(canRevive);
        }

        private void OnClick()
        {
            _extraCoinTarget.SafeSetObject(Current);
            _selectedStrategicAsset.SafeSetObject(_extraCoin);
        }
        #endregion
    }
    // ************************************
}
