using System;
using System.Collections.Generic;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Keeps the one pinned popup: pinning a popup unpins the previous one, and the fix listeners hear of each pin.
    /// </summary>
    public static class PopupsController
    {
        private static readonly List<Action<PopupTrigger>> FixListeners = new List<Action<PopupTrigger>>();
        private static PopupTrigger _fixed;

        /// <summary>Adds (toggle true) or removes (toggle false) a listener of the popups being pinned.</summary>
        public static void ListenOnFix(Action<PopupTrigger> callback, bool toggle)
        {
            FixListeners.Remove(callback);
            if (toggle)
            {
                FixListeners.Add(callback);
            }
        }

        internal static void Fix(PopupTrigger trigger)
        {
            var previous = _fixed;
            _fixed = trigger;
            if (previous != null && previous != trigger)
            {
                previous.Unfix();
            }
            foreach (var listener in FixListeners.ToArray())
            {
                listener(trigger);
            }
        }

        internal static void Unfix(PopupTrigger trigger)
        {
            if (_fixed == trigger)
            {
                _fixed = null;
            }
            trigger.Unfix();
        }
    }
}
