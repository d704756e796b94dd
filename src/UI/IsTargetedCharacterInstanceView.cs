/*
 * Sets a flag when the current unit is targeted, either as a living unit the attack preview
 * targets or as a heal target of the heal manager. Attack preview changes call OnUpdate, and SetUp
 * does the same through Current.
 */
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class IsTargetedCharacterInstanceView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private AttackDamagePreview _attackPreview;
        [SerializeField] private HealManager _healManager;
        [SerializeField] private BoolTarget _target;

        private System.Action _onUpdateCallback;
        #endregion

        //_properties
        #region Properties
        private System.Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;
        #endregion

        //_methods
        #region Methods
        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _attackPreview.Register(this, OnUpdateCallback, toggle);
        }

        protected override void SetUp(CharacterInstance instance)
        {
            OnUpdate();
        }

        private void OnUpdate()
        {
            var unit = Current;
            // The heal test sits outside the null and alive checks, so it also runs for dead or
            // null units, and a true result sets the flag on its own.
            _target.SafeSetValue((unit != null
                                && unit.Alive
                                && _attackPreview.IsTarget(unit))
                                || _healManager.IsTarget(unit));
        }
        #endregion
    }
    // ************************************
}
