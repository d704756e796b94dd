using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.Tools.Tutorials
{
    /// <summary>
    /// Queue of the tutorial tooltips offered to the player: a pushed tooltip waits until the flow
    /// shows it, stays shown until the player has done what it asks, and is never offered again.
    /// Its views listen to it: they are told each time a tooltip is shown or closed.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialFactory", menuName = "Rentetor/Tutorials/TutorialFactory")]
    public class TutorialFactory : RentetorScriptableObject, IUpdateable
    {
        [NonSerialized] private readonly List<TutorialTooltip> _pending = new List<TutorialTooltip>();
        [NonSerialized] private readonly HashSet<TutorialTooltip> _done = new HashSet<TutorialTooltip>();
        [NonSerialized] private Action _onUpdated;

        /// <summary>
        /// The tooltip shown now, if any.
        /// </summary>
        public TutorialTooltip Current { get; private set; }

        internal bool CanShowNext => Current == null && _pending.Count > 0;

        internal bool CanValidateCurrent => Current != null && Current.IsValidated();

        /// <summary>
        /// Queues the tooltip when its conditions hold and it was not offered before.
        /// </summary>
        public bool TryPushTutorialToolTip(TutorialTooltip tooltip)
        {
            if (tooltip == null || tooltip == Current || _pending.Contains(tooltip) || _done.Contains(tooltip) || !tooltip.CanShow())
            {
                return false;
            }
            _pending.Add(tooltip);
            return true;
        }

        internal IEnumerator ShowNext()
        {
            Current = _pending[0];
            _pending.RemoveAt(0);
            Debug.Log($"<color=cyan>{name}</color> Tutorial {Current.name}: {Current.Text}", this);
            _onUpdated?.Invoke();
            yield break;
        }

        internal IEnumerator ValidateCurrent()
        {
            Debug.Log($"<color=cyan>{name}</color> Tutorial {Current.name} done", this);
            _done.Add(Current);
            Current = null;
            _onUpdated?.Invoke();
            yield break;
        }

        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            _onUpdated -= callback;
            if (toggle)
            {
                _onUpdated += callback;
            }
        }
    }
}
