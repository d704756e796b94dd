/*
 * Links a miner's UI element to a popup. While the element is hovered, it publishes its rect to
 * the popup rect reference. When the popup trigger fires, it publishes or clears the miner in the
 * popup miner reference after a configurable delay. The hover and trigger listeners are attached
 * together with the element's other registrations.
 */
using System;
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class MinerPopupActivationView : MinerInstanceUiElement
    {
        [SerializeField] private PopupTrigger _trigger;
        [SerializeField] private BoolTargetGetter _isHovered;
        [SerializeField] private RectTransform _rect;
        [SerializeField] private RectTransformReference _popupRect;
        [SerializeField] private MinerInstanceReference _popupMiner;
        [SerializeField] private FloatValueRef _setReferenceDelay;

        private Action<bool> _onPopupTriggerCallback;
        private Action<bool> _onHoverCallback;

        private Action<bool> OnPopupTriggerCallback => _onPopupTriggerCallback ?? (_onPopupTriggerCallback = OnPopupTrigger);
        private Action<bool> OnHoverCallback => _onHoverCallback ?? (_onHoverCallback = OnHover);

        /// <summary>
        /// Pending delayed publish. Each trigger stops it, so only the latest request takes effect.
        /// </summary>
        private WaitForRentetorCoroutine _routine;

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);

            _isHovered.Register(this, OnHoverCallback, toggle);
            _trigger.Listen(OnPopupTriggerCallback, toggle);

            // On enable, the current hover state is applied at once instead of waiting for the
            // next change; on disable the hovered rect is released.
            if (toggle)
            { OnHover(_isHovered.SafeGetValue(false)); }
            else
            { OnHover(false); }

            // On both register and unregister, a delayed clear of the popup miner is scheduled
            // when a miner is shown.
            OnPopupTrigger(false);
        }

        protected override void SetUp(MinerInstance a)
        {
        }

        private void OnHover(bool toggle)
        {
            // Publishing needs a miner, but clearing goes through even without one.
            if (toggle && Current == null)
            { return; }

            _popupRect.RegisterObject(_rect, toggle);
        }

        private void OnPopupTrigger(bool toggle)
        {
            if (Current == null)
            { return; }

            _routine.SafeStopIfRunning();
            _routine = CoroutineHelper.StartCoroutine(WaitAndSet(toggle));
        }

        private IEnumerator WaitAndSet(bool toggle)
        {
            yield return new RentetorWaitForSeconds(_setReferenceDelay.SafeGetOrDefault());

            // Current is read after the wait, so the miner shown at that moment is the one
            // registered or cleared.
            _popupMiner.RegisterObject(Current, toggle);
        }
    }
}
