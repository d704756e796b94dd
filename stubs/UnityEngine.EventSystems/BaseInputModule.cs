// Stand-in for UnityEngine.EventSystems.BaseInputModule: the base of the modules that turn input into events for the
// event system on their object, with the engine's hover rule: when the object on top under the pointer changes, the
// objects left get exit and the objects entered get enter, up to their common parent.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        /// <summary>Called by the event system each frame.</summary>
        public abstract void Process();

        /// <summary>
        /// Moves the pointer's hover to newEnterTarget: exit goes to the hovered objects from the one entered last up to
        /// the common parent of both (excluded), then enter to newEnterTarget and its parents up to it.
        /// </summary>
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (var hovered in currentPointerData.hovered.ToArray())
                {
                    ExecuteEvents.Execute(hovered, currentPointerData, ExecuteEvents.pointerExitHandler);
                }
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null)
                {
                    currentPointerData.pointerEnter = null;
                    return;
                }
            }

            if (currentPointerData.pointerEnter == newEnterTarget)
            {
                return;
            }

            var commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
            if (currentPointerData.pointerEnter != null)
            {
                for (var t = currentPointerData.pointerEnter.transform; t != null && t != commonRoot; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            }

            currentPointerData.pointerEnter = newEnterTarget;
            for (var t = newEnterTarget.transform; t != null && t != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }

        /// <summary>The nearest transform that is g1's or one of its parents and g2's or one of its parents, or null.</summary>
        private static Transform FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null)
            {
                return null;
            }
            for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
            {
                for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
                {
                    if (t1 == t2)
                    {
                        return t1;
                    }
                }
            }
            return null;
        }
    }
}
