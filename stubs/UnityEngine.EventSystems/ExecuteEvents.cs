// Stand-in for UnityEngine.EventSystems.ExecuteEvents: sends a pointer event to the handlers of an object (its enabled
// components that take the event), or of the first object up its hierarchy that has such a handler.
namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<in T>(T handler, PointerEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter(e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit(e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown(e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp(e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick(e);

        /// <summary>Sends the event to the object's handlers; true when it had any.</summary>
        public static bool Execute<T>(GameObject target, PointerEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            var handled = false;
            foreach (var handler in target.GetComponents<T>())
            {
                if (handler is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                try
                {
                    functor(handler, eventData);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                handled = true;
            }
            return handled;
        }

        /// <summary>Sends the event to the first object from root up its parents that handles it; returns that object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, PointerEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, functor))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        /// <summary>The first object from root up its parents with an enabled handler of the event, or null.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                foreach (var handler in t.gameObject.GetComponents<T>())
                {
                    if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }
    }
}
