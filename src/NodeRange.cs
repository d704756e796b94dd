/*
 * A list of nodes taken from and returned to a static pool. Prepare and ResetElement both raise
 * the update callback, so listeners see the range change.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public class NodeRange : List<Node>, IPoolable, IUpdateable
    {
        private Action _onUpdateCallback = null;
        
        /// <summary>
        /// Passing true subscribes the callback and false unsubscribes it; removing a callback that
        /// was never added leaves the delegate unchanged.
        /// </summary>
        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            if (toggle) _onUpdateCallback += callback;
            else _onUpdateCallback -= callback;
        }

        public void Free()
        {
            StaticPooler<NodeRange>.Free(this);
        }

        public void CallUpdateCallback()
        {
            _onUpdateCallback?.Invoke();
        }
        
        public static NodeRange Get()
        {
            return StaticPooler<NodeRange>.Get();
        }
        
        public void Prepare()
        {
            CallUpdateCallback();
        }
        
        public void ResetElement()
        {
            // Clearing first means the listeners invoked next already see an empty range.
            Clear();
            CallUpdateCallback();
        }
    }
}
