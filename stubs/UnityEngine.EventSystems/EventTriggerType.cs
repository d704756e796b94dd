// Stand-in for UnityEngine.EventSystems.EventTriggerType: the kinds of UI event an event trigger reacts to.
namespace UnityEngine.EventSystems
{
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
    }
}
