using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rentetor.Tools.Controls
{
    /// <summary>
    /// Receives the pointer events of its object (enter, exit, down, up, click), which the event
    /// system sends it, and passes each, with its kind, to the listeners.
    /// </summary>
    [AddComponentMenu("Rentetor/Controls/CustomEventTrigger")]
    public class CustomEventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler
    {
        private readonly List<IEventTriggerListener> _listeners = new List<IEventTriggerListener>();

        /// <summary>
        /// Adds (toggle true) or removes a listener; adding twice keeps one, removing an absent
        /// one does nothing.
        /// </summary>
        public void Listen(IEventTriggerListener listener, bool toggle)
        {
            _listeners.Remove(listener);
            if (toggle)
            {
                _listeners.Add(listener);
            }
        }

        public void OnPointerEnter(PointerEventData eventData) => Trigger(eventData, EventTriggerType.PointerEnter);

        public void OnPointerExit(PointerEventData eventData) => Trigger(eventData, EventTriggerType.PointerExit);

        public void OnPointerDown(PointerEventData eventData) => Trigger(eventData, EventTriggerType.PointerDown);

        public void OnPointerUp(PointerEventData eventData) => Trigger(eventData, EventTriggerType.PointerUp);

        public void OnPointerClick(PointerEventData eventData) => Trigger(eventData, EventTriggerType.PointerClick);

        private void Trigger(PointerEventData eventData, EventTriggerType triggerType)
        {
            foreach (IEventTriggerListener listener in _listeners.ToArray())
            {
                listener.Trigger(eventData, triggerType);
            }
        }
    }
}
