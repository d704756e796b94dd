/*
 * Mirrors the tracked units data's remaining rewind uses into two value targets: whether any use
 * is left, and how many. It subscribes in Awake and unsubscribes in OnDestroy with one cached
 * delegate, and writes the targets only when the tracked data calls back.
 */
using System;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class RewindsView : UIBehaviour
    {
        [SerializeField] private UnitsTrackedData _trackedData;
        [SerializeField] private BoolTarget _hasUsesLeft;
        [SerializeField] private IntTarget _usesLeft;

        private Action _oOnUpdate;
        private Action OnUpdateAction => _oOnUpdate ?? (_oOnUpdate = OnUpdate);
        protected override void Awake()
        {
            base.Awake();
            Register(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Register(false);
        }

        private void Register(bool toggle)
        {
            _trackedData.RegisterUpdateCallback(OnUpdateAction, toggle);
        }

        private void OnUpdate()
        {
            // One call gives both the flag and, through the out parameter, the count.
            var hasUsesLeft = _trackedData.HasUsesLeft(out var usesLeft);

            _hasUsesLeft.SafeSetValueIfChange(hasUsesLeft);
            _usesLeft.SafeSetValueIfChange(usesLeft);
        }
    }
}
