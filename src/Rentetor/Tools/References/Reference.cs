using System;

namespace Rentetor.Tools.References
{
    /// <summary>
    /// Shared asset slot that components read and write at run time. Listeners registered with an owner are told
    /// whenever the slot changes; a listener whose owner has been destroyed is dropped.
    /// </summary>
    public abstract class Reference : RentetorScriptableObject
    {
        private readonly OwnedCallbackList _listeners = new OwnedCallbackList();

        public abstract bool HasValue { get; }

        /// <summary>Empties the slot.</summary>
        public abstract void Reset();

        /// <summary>Adds (toggle true) or removes (toggle false) a listener of the changes of this reference.</summary>
        public void Register(object owner, Action callback, bool toggle)
        {
            _listeners.Register(owner, callback, toggle);
        }

        protected void InvokeOnChanged()
        {
            _listeners.Invoke();
        }
    }
}
