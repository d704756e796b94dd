/*
 * Drives a bool target from whether the special action held by a SpecialActionUI can be used by
 * the current weapon system. Registration also hooks a change callback on that special action, and
 * each change re-applies the current system through SetInstance.
 */
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.Weapons.UI
{
    internal class WeaponSystemCanUseSpecialActionView : WeaponSystemUiElement
    {
        [SerializeField]
        private SpecialActionUI _specialAction;
        [SerializeField]
        private BoolTarget _target;
        [SerializeField]
        private bool _ignoreNullSpecialAction = true;


        //------LOGIC------//
        #region LOGIC
        private System.Action _onSpecialActionChangeCallback;
        /// <summary>
        /// Created once and reused for every registration call.
        /// </summary>
        private System.Action OnSpecialActionChangeCallback => _onSpecialActionChangeCallback ?? (_onSpecialActionChangeCallback = OnSpecialActionChange);

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);

            _specialAction.RegisterUpdateCallback(this.OnSpecialActionChangeCallback, toggle);
        }

        protected override void SetUp(WeaponSystem system)
        {
            var context = _specialAction.GetInstance();
            // With no context or no special action, the target is left untouched, unless
            // _ignoreNullSpecialAction is false, in which case it is set to true.
            if(context == null || context.SA.IsNull())
            {
                if(!_ignoreNullSpecialAction)
                    _target.SafeSetValue(true);

                return;
            }

            bool canUse = context.SA.CanUse(system);
            _target.SafeSetValue(canUse);
        }

        private void OnSpecialActionChange()
        {
            this.SetInstance(this.Current);
        }
        #endregion
    }
}
