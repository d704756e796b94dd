using System;
using System.Collections;
using Rentetor.Tools.Inputs;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.Tools.IMGUI
{
    /// <summary>
    /// Base of the debug windows: the toggle action shows or hides the window, where the subclass
    /// draws its tools under a shared debug-mode switch. Windows that cannot activate (by default
    /// outside the editor) neither listen nor draw.
    /// </summary>
    public abstract class BaseAdminInterface : MonoBehaviour
    {
        [SerializeField] private string _title;
        [SerializeField] private Rect _windowRect = new Rect(20f, 20f, 400f, 600f);
        [SerializeField] private InputActionValueRef _toggleAction;

        private Action<InputAction> _onToggle;
        private Action<InputAction> OnToggleCallback => _onToggle ??= _ => Active = !Active;

        /// <summary>
        /// Debug mode, shared by every window: the cheats that change the game need it.
        /// </summary>
        public static bool ActiveDebug { get; private set; }

        /// <summary>
        /// Whether the window is shown.
        /// </summary>
        protected bool Active { get; private set; }

        protected Rect WindowRect => _windowRect;

        protected virtual bool CanActivate => Application.isEditor;

        private void OnEnable()
        {
            if (CanActivate)
            {
                Register(true);
            }
        }

        private void OnDisable()
        {
            Register(false);
        }

        /// <summary>
        /// Adds (toggle true) or removes the window's input listeners.
        /// </summary>
        protected virtual void Register(bool toggle)
        {
            _toggleAction.SafeRegisterPerform(OnToggleCallback, toggle);
        }

        private void OnGUI()
        {
            if (!Active || !CanActivate)
            {
                return;
            }
            _windowRect = GUILayout.Window(GetInstanceID(), _windowRect, DrawWindow, string.IsNullOrEmpty(_title) ? name : _title);
        }

        private void DrawWindow(int windowID)
        {
            ActiveDebug = GUILayout.Toggle(ActiveDebug, "Debug mode");
            DrawTool(windowID);
        }

        protected abstract void DrawTool(int windowID);

        /// <summary>
        /// Runs a routine started from the window.
        /// </summary>
        protected void Run(IEnumerator routine)
        {
            StartCoroutine(routine);
        }
    }
}
