/*
 * Keeps the player's reinforcement points between zero and a serialized cap. Add and Remove clamp
 * the new total, then pass notification to TryCallUpdateCallbackOrDelay, while the registered
 * callbacks are invoked through CallUpdateCallback.
 */
using System;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.Reinforcement
{
    /// <summary>
    /// The reinforcement points the player holds, between 0 and MaxPoints; every change is told to
    /// the listeners.
    /// </summary>
    [CreateAssetMenu(fileName = "ReinforcementContext", menuName = "ValleLia/Reinforcement/ReinforcementContext")]
    public class ReinforcementContext : RentetorScriptableObject, ILockableUpdateable
    {
        [SerializeField] private int _points;
        [SerializeField] private int _maxPoints = 10;

        private Action _onUpdatedCallback;

        public int Points => _points;

        public int MaxPoints => _maxPoints;

        public void Add(int points)
        {
            // Only the top is clamped here: with the default cap of 10, holding 8 and adding 5
            // gives 10.
            _points = Mathf.Min(_points + points, _maxPoints);
            this.TryCallUpdateCallbackOrDelay();
        }

        public void Remove(int points)
        {
            // Only the bottom is clamped here: holding 3 and removing 5 gives 0.
            _points = Mathf.Max(_points - points, 0);
            this.TryCallUpdateCallbackOrDelay();
        }

        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            // Removing first means registering the same callback twice keeps one copy, and a false
            // toggle only unregisters it.
            _onUpdatedCallback -= callback;
            if (toggle)
            {
                _onUpdatedCallback += callback;
            }
        }

        void ILockableUpdateable.CallUpdateCallback()
        {
            _onUpdatedCallback?.Invoke();
        }
    }
}
