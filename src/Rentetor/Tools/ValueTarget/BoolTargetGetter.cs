using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Bool target that others can also read and listen to: whoever sets it (a hover, a toggle) tells the
    /// registered listeners the new value when it changes. Listeners whose owner is a destroyed engine object are
    /// dropped.
    /// </summary>
    [AddComponentMenu("Rentetor/ValueTarget/BoolTargetGetter")]
    public class BoolTargetGetter : BoolTarget
    {
        private readonly List<(object owner, Action<bool> callback)> _listeners = new List<(object, Action<bool>)>();
        private bool _notified;
        private bool _lastNotified;

        /// <summary>Adds (toggle true) or removes (toggle false) a listener; adding it twice keeps one entry.</summary>
        public void Register(object owner, Action<bool> callback, bool toggle)
        {
            _listeners.RemoveAll(l => l.callback == callback && ReferenceEquals(l.owner, owner));
            if (toggle)
            {
                _listeners.Add((owner, callback));
            }
        }

        protected override void UpdateTarget(bool value)
        {
            base.UpdateTarget(value);
            if (_notified && _lastNotified == value)
            {
                return;
            }
            _notified = true;
            _lastNotified = value;
            _listeners.RemoveAll(l => l.owner is UnityEngine.Object unityObject && unityObject == null);
            foreach (var (_, callback) in _listeners.ToArray())
            {
                callback(value);
            }
        }
    }
}
