using System;
using System.Collections.Generic;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Holds back the change notifications of one updateable while open (scopes on one target nest). A change made
    /// under the lock is noted instead of notified; when a scope opened with callUpdate closes, a noted change is
    /// notified once the last scope on the target has closed. Changes under scopes opened without callUpdate only
    /// are dropped (a simulation that is undone before the lock ends).
    /// </summary>
    public sealed class LockUpdateScope : IDisposable
    {
        private sealed class LockState
        {
            public int locks;
            public bool pending;
            public bool callOnRelease;
        }

        private static readonly Dictionary<ILockableUpdateable, LockState> States =
            new Dictionary<ILockableUpdateable, LockState>(ReferenceEqualityComparer.Instance);

        private ILockableUpdateable _target;
        private bool _callUpdate;

        private LockUpdateScope(ILockableUpdateable target, bool callUpdate)
        {
            _target = target;
            _callUpdate = callUpdate;
        }

        public static LockUpdateScope LockUpdate(ILockableUpdateable target, bool callUpdate)
        {
            if (!States.TryGetValue(target, out var state))
            {
                state = new LockState();
                States.Add(target, state);
            }
            state.locks++;
            return new LockUpdateScope(target, callUpdate);
        }

        /// <summary>Whether a change of the target is to be noted rather than notified now.</summary>
        internal static bool TryDelay(ILockableUpdateable target)
        {
            if (!States.TryGetValue(target, out var state))
            {
                return false;
            }
            state.pending = true;
            return true;
        }

        public void Dispose()
        {
            if (_target == null)
            {
                return;
            }
            var target = _target;
            _target = null;
            var state = States[target];
            if (_callUpdate && state.pending)
            {
                state.callOnRelease = true;
            }
            if (--state.locks > 0)
            {
                return;
            }
            States.Remove(target);
            if (state.callOnRelease)
            {
                target.CallUpdateCallback();
            }
        }
    }
}
