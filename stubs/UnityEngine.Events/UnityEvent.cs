// Stand-in for UnityEngine.Events.UnityEvent and UnityAction: an event that components listen to at run time (a button's
// click); Invoke calls the listeners in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [System.Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _calls.Add(call);
        }

        /// <summary>Removes the listener (a delegate equal to the one added).</summary>
        public void RemoveListener(UnityAction call)
        {
            _calls.Remove(call);
        }

        public void Invoke()
        {
            foreach (var call in _calls.ToArray())
            {
                call();
            }
        }
    }
}
