using System;
using UnityEngine;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Bool target that others can also read and listen to: whoever sets it (a hover, a toggle) tells the
    /// registered listeners when the value changes.
    /// </summary>
    [AddComponentMenu("Rentetor/ValueTarget/BoolTargetGetter")]
    public class BoolTargetGetter : BoolTarget
    {
        private readonly OwnedCallbackList _listeners = new OwnedCallbackList();
        private bool _notified;
        private bool _lastNotified;

        public void Register(object owner, Action callback, bool toggle)
        {
            _listeners.Register(owner, callback, toggle);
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
            _listeners.Invoke();
        }
    }
}
