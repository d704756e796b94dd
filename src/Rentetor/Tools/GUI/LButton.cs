using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// A button that others listen to: a click (from the pointer, a shortcut or the host) calls the click listeners,
    /// only while the button is interactable and active.
    /// </summary>
    [AddComponentMenu("Rentetor/GUI/LButton")]
    public class LButton : MonoBehaviour
    {
        [SerializeField] private bool _interactable = true;

        private readonly List<Action> _onClick = new List<Action>();

        public bool Interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        /// <summary>Adds (toggle true) or removes (toggle false) a click listener; adding it twice keeps one.</summary>
        public void ListenClick(Action callback, bool toggle)
        {
            _onClick.Remove(callback);
            if (toggle)
            {
                _onClick.Add(callback);
            }
        }

        public void Click()
        {
            if (!_interactable || !isActiveAndEnabled)
            {
                return;
            }
            foreach (var callback in _onClick.ToArray())
            {
                callback();
            }
        }
    }
}
