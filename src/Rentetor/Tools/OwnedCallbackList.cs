using System;
using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// Change listeners, each registered with its owner. Invoke calls them in registration order and first drops
    /// the ones whose owner is a destroyed engine object.
    /// </summary>
    public sealed class OwnedCallbackList
    {
        private readonly List<(object owner, Action callback)> _listeners = new List<(object, Action)>();

        /// <summary>Adds (toggle true) or removes (toggle false) a listener; adding it twice keeps one entry.</summary>
        public void Register(object owner, Action callback, bool toggle)
        {
            if (callback == null)
            {
                return;
            }
            _listeners.RemoveAll(l => l.callback == callback && ReferenceEquals(l.owner, owner));
            if (toggle)
            {
                _listeners.Add((owner, callback));
            }
        }

        public void Invoke()
        {
            _listeners.RemoveAll(l => l.owner is UnityEngine.Object unityObject && unityObject == null);
            foreach (var (_, callback) in _listeners.ToArray())
            {
                callback();
            }
        }
    }
}
