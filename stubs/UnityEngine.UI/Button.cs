// Stand-in for UnityEngine.UI.Button: a UI button whose click (the pointer's, through OnPointerClick, which the host
// calls) invokes onClick while the button can be used.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }

        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }
    }
}
