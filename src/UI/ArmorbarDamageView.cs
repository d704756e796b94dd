/*
 * Shows a vehicle's armor bar together with the damage an attack preview predicts for it, and
 * redraws when that preview calls back. SetUp unsubscribes before it subscribes again, and a null
 * vehicle clears the view and stays unsubscribed. OnPreview reruns SetUp for the current vehicle.
 */
using System;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class ArmorbarDamageView : VehicleInstanceUiElement
    {
        [SerializeField] private AttackDamagePreview _attackPreview;
        [SerializeField] private DamagePreviewView _view;

        private Action _onPreviewCallback;

        /// <summary>
        /// Cached so that subscribing and unsubscribing pass the same delegate instance.
        /// </summary>
        private Action OnPreviewCallback => _onPreviewCallback ?? (_onPreviewCallback = OnPreview);
        
        private void OnDestroy()
        {
            Register(false);
        }

        protected override void SetUp(VehicleInstance instance)
        {
            Register(false);
            if (instance.IsNull())
            {
                _view.Clear();
                return;
            }
            Register(true);

            _attackPreview.TryGetDamage(instance, out var simulatedDamage);
            
            _view.Setup(instance.CurrentArmor, instance.MaxArmor, simulatedDamage);
        }

        private void Register(bool toggle)
        {
            _attackPreview.Register(this, OnPreviewCallback, toggle);
        }

        private void OnPreview()
        {
            SetUp(Current);
        }
    }
}
