using System;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// One pickable entry of a selector. A click on its button, or its input action, picks its item, as long as it
    /// can be selected (CheckCanBeSelected, applied to the button's interactable state by SetCanBeSelected). It shows
    /// whether its item is the selected one and which action picks it.
    /// </summary>
    public abstract class SelectorItem<T> : MonoBehaviour
    {
        [SerializeField] private LButton _button;
        [SerializeField] private BoolTarget _selected;
        [SerializeField] private InputActionTarget _actionView;

        protected T _item;

        private ISelector<T> _selector;
        private InputAction _action;
        private bool _canBeSelected;
        private Action _onClickCallback;
        private Action<InputAction.CallbackContext> _onActionCallback;

        private Action OnClickCallback => _onClickCallback ??= Select;
        private Action<InputAction.CallbackContext> OnActionCallback => _onActionCallback ??= _ => Select();

        public T Item => _item;

        public RectTransform RectTransform => transform as RectTransform;

        /// <summary>Binds the item to its selector and shows the item.</summary>
        public void Setup(ISelector<T> selector, T item)
        {
            _selector = selector;
            _item = item;
            OnUpdated();
            SetCanBeSelected();
        }

        /// <summary>Makes this action pick the item (null for none).</summary>
        public void SetAction(InputAction action)
        {
            ListenAction(false);
            _action = action;
            ListenAction(isActiveAndEnabled);
            _actionView.SafeSetValue(action);
        }

        internal void SetSelected(bool selected)
        {
            _selected.SafeSetValueIfChange(selected);
        }

        protected void SetCanBeSelected()
        {
            _canBeSelected = CheckCanBeSelected();
            _button.SafeSetInteractable(_canBeSelected);
        }

        protected virtual bool CheckCanBeSelected()
        {
            return _item is UnityEngine.Object unityObject ? unityObject != null : _item != null;
        }

        /// <summary>Runs when the item is given, to show it.</summary>
        protected virtual void OnUpdated()
        {
        }

        /// <summary>Runs after the selector took the item as the selected one.</summary>
        protected virtual void OnSelected()
        {
        }

        private void OnEnable()
        {
            _button.Listen(OnClickCallback, true);
            ListenAction(true);
        }

        private void OnDisable()
        {
            _button.Listen(OnClickCallback, false);
            ListenAction(false);
        }

        private void ListenAction(bool toggle)
        {
            if (_action == null)
            {
                return;
            }
            _action.performed -= OnActionCallback;
            if (toggle)
            {
                _action.performed += OnActionCallback;
            }
        }

        private void Select()
        {
            SetCanBeSelected();
            if (!_canBeSelected || _selector == null)
            {
                return;
            }
            _selector.Select(_item);
            OnSelected();
        }
    }
}
