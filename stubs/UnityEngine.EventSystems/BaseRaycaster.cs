// Stand-in for UnityEngine.EventSystems.BaseRaycaster: the base of the components that find what lies under a screen
// point for the event system; the enabled ones are those the event system asks.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> Enabled = new List<BaseRaycaster>();

        /// <summary>Adds what lies under the event's position to resultAppendList.</summary>
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            base.OnEnable();
            Enabled.Add(this);
        }

        protected override void OnDisable()
        {
            Enabled.Remove(this);
            base.OnDisable();
        }
    }
}
