using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// One part of a view of an item: it is given the item (by its SelectableUI or directly with SetInstance) and
    /// redraws itself from it in SetUp, which runs again on every refresh, also for a null item. While enabled it may
    /// listen to other things: AdditionnalRegister(true) runs when it is enabled, AdditionnalRegister(false) when it
    /// is disabled.
    /// </summary>
    public abstract class SelectableUiElement<T> : MonoBehaviour
    {
        private T _current;

        /// <summary>The item shown.</summary>
        public T Current => _current;

        public void SetInstance(T instance)
        {
            _current = instance;
            SetUp(instance);
        }

        /// <summary>Redraws the element from the item it shows.</summary>
        protected void ResetCurrent()
        {
            SetUp(_current);
        }

        protected abstract void SetUp(T instance);

        protected virtual void AdditionnalRegister(bool toggle)
        {
        }

        private void OnEnable()
        {
            AdditionnalRegister(true);
        }

        private void OnDisable()
        {
            AdditionnalRegister(false);
        }
    }
}
