using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace Rentetor.Tools.Inputs
{
    /// <summary>
    /// Null-safe reads of an input action field, and its perform listeners. Registering a listener
    /// enables the action; an action nothing registers is enabled by its owner.
    /// </summary>
    public static class InputActionValueRefExtensions
    {
        private static readonly Dictionary<(InputAction action, Action<InputAction> callback), Action<InputAction.CallbackContext>> Listeners =
            new Dictionary<(InputAction, Action<InputAction>), Action<InputAction.CallbackContext>>();

        /// <summary>
        /// Whether the action was performed this frame.
        /// </summary>
        public static bool SafeIsTriggerred(this InputActionValueRef reference)
        {
            InputAction action = reference.SafeGetOrDefault();
            return action != null && action.triggered;
        }

        /// <summary>
        /// The action's value while it is driven (started or performed); false otherwise.
        /// </summary>
        public static bool SafeTryReadValue<T>(this InputActionValueRef reference, out T value) where T : struct
        {
            return reference.SafeGetOrDefault().SafeTryReadValue(out value);
        }

        /// <summary>
        /// The action's value while it is driven (started or performed); false otherwise.
        /// </summary>
        public static bool SafeTryReadValue<T>(this InputAction action, out T value) where T : struct
        {
            if (!IsInProgress(action))
            {
                value = default;
                return false;
            }
            value = action.ReadValue<T>();
            return true;
        }

        public static T SafeReadValue<T>(this InputActionValueRef reference) where T : struct
        {
            InputAction action = reference.SafeGetOrDefault();
            return action != null ? action.ReadValue<T>() : default;
        }

        /// <summary>
        /// Whether the action can be used at all: it exists and is enabled.
        /// </summary>
        public static bool SafeHasAnyValidControl(this InputActionValueRef reference)
        {
            InputAction action = reference.SafeGetOrDefault();
            return action != null && action.enabled;
        }

        /// <summary>
        /// Whether a control is driving the action right now.
        /// </summary>
        public static bool SafeIsActiveControlValid(this InputActionValueRef reference)
        {
            return IsInProgress(reference.SafeGetOrDefault());
        }

        /// <summary>
        /// Adds (toggle true) or removes a listener of the action's performs; adding it twice keeps
        /// one.
        /// </summary>
        public static void SafeRegisterPerform(this InputActionValueRef reference, Action<InputAction> callback, bool toggle)
        {
            InputAction action = reference.SafeGetOrDefault();
            if (toggle)
            {
                Register(action, callback);
            }
            else
            {
                Unregister(action, callback);
            }
        }

        /// <summary>
        /// As SafeRegisterPerform, keeping in registered the action the listener is on, so the
        /// listener comes off the action it was put on and repeated calls change nothing.
        /// </summary>
        public static void SafeRegisterPerform(this InputActionValueRef reference, ref InputAction registered, Action<InputAction> callback, bool toggle)
        {
            InputAction action = toggle ? reference.SafeGetOrDefault() : null;
            if (registered == action)
            {
                return;
            }
            Unregister(registered, callback);
            registered = action;
            Register(registered, callback);
        }

        private static bool IsInProgress(InputAction action)
        {
            return action != null && action.enabled && action.inProgress;
        }

        private static void Register(InputAction action, Action<InputAction> callback)
        {
            if (action == null || callback == null || Listeners.ContainsKey((action, callback)))
            {
                return;
            }
            Action<InputAction.CallbackContext> listener = context => callback(context.action);
            Listeners.Add((action, callback), listener);
            action.performed += listener;
            action.Enable();
        }

        private static void Unregister(InputAction action, Action<InputAction> callback)
        {
            if (action == null || callback == null || !Listeners.TryGetValue((action, callback), out Action<InputAction.CallbackContext> listener))
            {
                return;
            }
            Listeners.Remove((action, callback));
            action.performed -= listener;
        }
    }
}
