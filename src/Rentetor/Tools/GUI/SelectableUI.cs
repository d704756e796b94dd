using System;
using System.Collections.Generic;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// A view of one item made of elements (the TElement components under it, nested views of the same kind
    /// excluded). Setting the item passes it to every element. With a reference assigned, the view shows the
    /// reference's item while enabled and follows its changes. While enabled it also follows the item's own updates
    /// (when the item is updateable): each one refreshes the elements. Listeners registered with
    /// RegisterUpdateCallback hear every change of the item shown and every refresh.
    /// </summary>
    public class SelectableUI<T, TRef, TElement> : MonoBehaviour, IUpdateable
        where TRef : Reference<T>
        where TElement : SelectableUiElement<T>
    {
        [SerializeField] private TRef _reference;

        private readonly List<Action> _callbacks = new List<Action>();
        private List<TElement> _elements;
        private T _instance;
        private T _registered;
        private bool _isRegistered;
        private Action _onReferenceChangedCallback;
        private Action _onInstanceUpdatedCallback;

        private Action OnReferenceChangedCallback => _onReferenceChangedCallback ??= OnReferenceChanged;
        private Action OnInstanceUpdatedCallback => _onInstanceUpdatedCallback ??= Refresh;

        private List<TElement> Elements
        {
            get
            {
                if (_elements == null)
                {
                    _elements = new List<TElement>();
                    foreach (var element in GetComponentsInChildren<TElement>(true))
                    {
                        var owners = element.GetComponentsInParent<SelectableUI<T, TRef, TElement>>(true);
                        if (owners.Length > 0 && owners[0] == this)
                        {
                            _elements.Add(element);
                        }
                    }
                }
                return _elements;
            }
        }

        public T GetInstance() => _instance;

        public void SetInstance(T instance)
        {
            _instance = instance;
            if (isActiveAndEnabled)
            {
                RegisterInstance(true);
            }
            Refresh();
        }

        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            _callbacks.Remove(callback);
            if (toggle)
            {
                _callbacks.Add(callback);
            }
        }

        private void OnEnable()
        {
            _reference.Listen(this, OnReferenceChangedCallback, true);
            if (_reference != null)
            {
                _instance = _reference.Object;
            }
            RegisterInstance(true);
            if (_reference != null)
            {
                Refresh();
            }
        }

        private void OnDisable()
        {
            _reference.Listen(this, OnReferenceChangedCallback, false);
            RegisterInstance(false);
        }

        private void OnReferenceChanged()
        {
            SetInstance(_reference.Object);
        }

        private void Refresh()
        {
            foreach (var element in Elements)
            {
                if (element != null)
                {
                    element.SetInstance(_instance);
                }
            }
            foreach (var callback in _callbacks.ToArray())
            {
                callback();
            }
        }

        /// <summary>Moves the update listener to the item shown (toggle true) or drops it (toggle false).</summary>
        private void RegisterInstance(bool toggle)
        {
            if (_isRegistered)
            {
                if (toggle && EqualityComparer<T>.Default.Equals(_registered, _instance))
                {
                    return;
                }
                Listen(_registered, false);
                _registered = default;
                _isRegistered = false;
            }
            if (toggle && _instance != null)
            {
                Listen(_instance, true);
                _registered = _instance;
                _isRegistered = true;
            }
        }

        private void Listen(T instance, bool toggle)
        {
            if (instance is IUpdateable<Action> updateableAction)
            {
                updateableAction.RegisterUpdateCallback(OnInstanceUpdatedCallback, toggle);
            }
            else if (instance is IUpdateable updateable)
            {
                updateable.RegisterUpdateCallback(OnInstanceUpdatedCallback, toggle);
            }
        }
    }
}
