// Stand-in for UnityEngine.EventSystems.PointerEventData: what a pointer event tells its handlers.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }
}
