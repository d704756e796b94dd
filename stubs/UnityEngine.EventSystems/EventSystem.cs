// Stand-in for UnityEngine.EventSystems.EventSystem: the scene's event system. Each frame (its Update) the current one
// has the input module on its object process the pointer; it gathers what the scene's enabled raycasters find under a
// screen point, the object drawn on top first, as the engine sorts them.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> Systems = new List<EventSystem>();

        /// <summary>The event system that processes input: the first one enabled.</summary>
        public static EventSystem current => Systems.Count > 0 ? Systems[0] : null;

        /// <summary>The enabled input module on the event system's object.</summary>
        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (var module in gameObject.GetComponents<BaseInputModule>())
                {
                    if (module.isActiveAndEnabled)
                    {
                        return module;
                    }
                }
                return null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Systems.Add(this);
        }

        protected override void OnDisable()
        {
            Systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current == this)
            {
                currentInputModule?.Process();
            }
        }

        /// <summary>
        /// Fills raycastResults with what every enabled raycaster finds under the event's position, sorted as the engine
        /// does: a higher sorting layer first, then a higher sorting order, then the nearer, then in the order found.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.Enabled.ToArray())
            {
                raycaster.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort(RaycastComparer);
        }

        private static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.sortingLayer != rhs.sortingLayer)
            {
                return SortingLayer.GetLayerValueFromID(rhs.sortingLayer).CompareTo(SortingLayer.GetLayerValueFromID(lhs.sortingLayer));
            }
            if (lhs.sortingOrder != rhs.sortingOrder)
            {
                return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            }
            if (lhs.distance != rhs.distance)
            {
                return lhs.distance.CompareTo(rhs.distance);
            }
            return lhs.index.CompareTo(rhs.index);
        }
    }
}
