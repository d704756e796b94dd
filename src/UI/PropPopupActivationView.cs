/*
 * Links the current prop to popup references. While the element is hovered, its RectTransform is
 * registered in a RectTransformReference. When the PopupTrigger fires, the current prop is added
 * to or removed from a PropReference after a configurable delay, run as a coroutine.
 */
using System.Collections;
using System;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.GUI.Popups;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using Rentetor.Tools.References;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropPopupActivationView : PropUiElement
    {
        [SerializeField] PopupTrigger _trigger;
        [SerializeField] BoolTargetGetter _isHovered;
        [SerializeField] RectTransform _rect;
        [SerializeField] RectTransformReference _popupRect;
        [SerializeField] PropReference _popupProp;
        [SerializeField] FloatValueRef _setReferenceDelay;
        Action<bool> _onPopupTriggerCallback;
        Action<bool> _onHoverCallback;
        WaitForRentetorCoroutine _routine;
        
        Action<bool> OnPopupTriggerCallback => _onPopupTriggerCallback ??= OnPopupTrigger;
        Action<bool> OnHoverCallback => _onHoverCallback ??= OnHover;

        //----------------------------------------------------------------------------------------------------

        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _isHovered.Register(this, OnHoverCallback, toggle);
            _trigger.Listen(OnPopupTriggerCallback, toggle);
            // Runs on both register and unregister, starting the delayed removal of the current
            // prop so a registration left from earlier is undone.
            OnPopupTrigger(false);

            if (toggle)
            {
                OnHover(_isHovered.SafeGetValue(false));
            }
            else
            {
                OnHover(false);
            }
        }

        protected override void SetUp(Prop _)
        {
        }

        //----------------------------------------------------------------------------------------------------

        void OnHover(bool toggle)
        {
            // Only turning on requires a prop. Turning off always proceeds, so the rect is removed
            // even after the prop is gone.
            if (toggle && Current == null) return;
            
            _popupRect.RegisterObject(_rect, toggle);
        }

        void OnPopupTrigger(bool toggle)
        {
            if (Current == null) return;

            // Stopping the earlier routine first means that when triggers arrive within the delay,
            // only the last trigger state takes effect.
            _routine.SafeStopIfRunning();
            _routine = CoroutineHelper.StartCoroutine(WaitAndSet(toggle));
        }
        
        IEnumerator WaitAndSet(bool toggle)
        {
            yield return new RentetorWaitForSeconds(_setReferenceDelay.SafeGetOrDefault());
            // Current is read after the wait, so the prop registered is the one shown at that
            // moment, not the one shown when the trigger fired.
            _popupProp.RegisterObject(Current, toggle);
        }
    }
}
