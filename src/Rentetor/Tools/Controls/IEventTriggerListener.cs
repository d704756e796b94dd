using UnityEngine.EventSystems;

namespace Rentetor.Tools.Controls
{
    /// <summary>
    /// Told of the pointer events a CustomEventTrigger receives.
    /// </summary>
    public interface IEventTriggerListener
    {
        void Trigger(PointerEventData eventData, EventTriggerType triggerType);
    }
}
