using System;
using System.Collections.Generic;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Opens a popup once its element has been hovered for a delay, and closes it when the hover ends. While open, the
    /// fix action pins the popup (it then stays open after the hover ends, until the fix action is used again or
    /// another popup is pinned), and PopupsController tells its listeners. Listeners hear every opening (true) and
    /// closing (false).
    /// </summary>
    [AddComponentMenu("Rentetor/GUI/Popups/PopupTrigger")]
    public class PopupTrigger : MonoBehaviour
    {
        [SerializeField] private BoolTargetGetter _isHovered;
        [SerializeField, Min(0f)] private float _openDelay = 0.5f;
        [SerializeField] private InputActionReference _fixAction;

        private readonly List<Action<bool>> _listeners = new List<Action<bool>>();
        private float _hoverTime;
        private bool _open;
        private bool _fixed;

        /// <summary>Adds (toggle true) or removes (toggle false) a listener of the openings and closings.</summary>
        public void Listen(Action<bool> callback, bool toggle)
        {
            _listeners.Remove(callback);
            if (toggle)
            {
                _listeners.Add(callback);
            }
        }

        /// <summary>Unpins the popup (another one was pinned); it closes unless still hovered.</summary>
        internal void Unfix()
        {
            _fixed = false;
            if (!IsHovered)
            {
                SetOpen(false);
            }
        }

        private bool IsHovered => _isHovered.SafeGetValue(false);

        private void Update()
        {
            if (!IsHovered)
            {
                _hoverTime = 0f;
                if (_open && !_fixed)
                {
                    SetOpen(false);
                }
            }
            else if (!_open)
            {
                _hoverTime += Time.deltaTime;
                if (_hoverTime >= _openDelay)
                {
                    SetOpen(true);
                }
            }

            if (_open && _fixAction != null && _fixAction.action.triggered)
            {
                if (_fixed)
                {
                    PopupsController.Unfix(this);
                }
                else
                {
                    _fixed = true;
                    PopupsController.Fix(this);
                }
            }
        }

        private void OnDisable()
        {
            _hoverTime = 0f;
            if (_fixed)
            {
                PopupsController.Unfix(this);
            }
            SetOpen(false);
        }

        private void SetOpen(bool open)
        {
            if (_open == open)
            {
                return;
            }
            _open = open;
            foreach (var listener in _listeners.ToArray())
            {
                listener(open);
            }
        }
    }
}
