/*
 * State activator that requests the next state whenever the selected strategic-asset reference
 * changes to a value while activation is allowed. It has no automatic-activation check of its own,
 * and AfterActivation only defers to the base.
 */
using System;
using Rentetor.Tools.FSM;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    class StrategicAssetActivator : StateActivator
    {
        private Action? _selectedSAChangedAction;
        /// <summary>
        /// Cached so that registration and unregistration use the same delegate instance.
        /// </summary>
        private Action SelectedSAChangedAction => _selectedSAChangedAction ??= SelectedSAChanged;
        
        [SerializeField] SpecialActionProxyReference _selectedStrategicAsset;
        
        protected override void AdditionalRegister(bool toggle)
        {
            _selectedStrategicAsset.Register(this, SelectedSAChangedAction, toggle);
        }

        protected override void AfterActivation(bool success)
        {
            base.AfterActivation(success);
        }

        void SelectedSAChanged()
        {
            if(!CanActivate) return;
            if(!_selectedStrategicAsset.HasValue) return;
            RequestNextState();
        }
    }
}
