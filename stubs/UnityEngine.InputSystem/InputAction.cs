// Stand-in for the Input System's InputAction (UnityEngine.InputSystem): an action the scripts enable, listen to and
// read. No device drives it: the host presses, releases or sets its value (Press, Release, Click, SetValue), and the
// action answers as the engine's would, with started/performed/canceled callbacks and per-frame queries.
using System;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    public class InputAction
    {
        private object _value;
        private bool _pressed;
        private int _pressedFrame = -1;
        private int _releasedFrame = -1;
        private int _performedFrame = -1;
        private InputActionPhase _phase = InputActionPhase.Disabled;

        public InputAction(string name = null)
        {
            this.name = name;
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }

        public bool enabled => _phase != InputActionPhase.Disabled;

        /// <summary>Whether the action was performed during the current frame.</summary>
        public bool triggered => IsCurrentInputFrame(_performedFrame);

        public void Enable()
        {
            if (!enabled)
            {
                _phase = InputActionPhase.Waiting;
            }
        }

        /// <summary>Started or performed, and not yet canceled.</summary>
        public bool inProgress => _phase == InputActionPhase.Started || _phase == InputActionPhase.Performed;

        public bool WasPressedThisFrame() => IsCurrentInputFrame(_pressedFrame);

        public bool WasReleasedThisFrame() => IsCurrentInputFrame(_releasedFrame);

        /// <summary>The current value; a button reads 1 while pressed, 0 otherwise; a value of another type reads default.</summary>
        public TValue ReadValue<TValue>() where TValue : struct => _value is TValue value ? value : default;

        public override string ToString() => name ?? "<Unnamed>";

        #region Host

        /// <summary>Host: presses the action as a button (started, then performed) for the coming frame.</summary>
        public void Press()
        {
            if (!enabled || _pressed)
            {
                return;
            }
            _pressed = true;
            _value = 1f;
            _pressedFrame = InputFrame;
            Raise(InputActionPhase.Started, started);
            Perform();
        }

        /// <summary>Host: releases a pressed button action (canceled).</summary>
        public void Release()
        {
            if (!enabled || !_pressed)
            {
                return;
            }
            _pressed = false;
            _value = 0f;
            _releasedFrame = InputFrame;
            Raise(InputActionPhase.Canceled, canceled);
            _phase = InputActionPhase.Waiting;
        }

        /// <summary>Host: a press and its release at once; the action counts as pressed and performed this frame.</summary>
        public void Click()
        {
            Press();
            Release();
        }

        /// <summary>
        /// Host: sets the value of a value action (a stick, the pointer position, a wheel). A value other than default
        /// starts the action if it was waiting and performs it; the default value cancels it.
        /// </summary>
        public void SetValue<TValue>(TValue value) where TValue : struct
        {
            if (!enabled)
            {
                return;
            }
            _value = value;
            if (value.Equals(default(TValue)))
            {
                if (_phase == InputActionPhase.Started || _phase == InputActionPhase.Performed)
                {
                    Raise(InputActionPhase.Canceled, canceled);
                }
                _phase = InputActionPhase.Waiting;
                return;
            }
            if (_phase == InputActionPhase.Waiting)
            {
                Raise(InputActionPhase.Started, started);
            }
            Perform();
        }

        #endregion

        /// <summary>
        /// The frame the host's input belongs to: input set between two frames is read by the next one, as the
        /// engine reads the input events at the start of a frame.
        /// </summary>
        private static int InputFrame => Time.frameCount + 1;

        private static bool IsCurrentInputFrame(int frame) => frame == Time.frameCount || frame == InputFrame;

        private void Perform()
        {
            _performedFrame = InputFrame;
            Raise(InputActionPhase.Performed, performed);
        }

        private void Raise(InputActionPhase phase, Action<CallbackContext> callbacks)
        {
            _phase = phase;
            callbacks?.Invoke(new CallbackContext(this, phase));
        }

        /// <summary>What a started/performed/canceled callback receives.</summary>
        public readonly struct CallbackContext
        {
            private readonly InputActionPhase _phase;

            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                _phase = phase;
            }

            public InputAction action { get; }
        }
    }
}
