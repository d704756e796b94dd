// Stand-in for the Input System's InputSystemUIInputModule (UnityEngine.InputSystem.UI): the event system's module for
// the pointer. Each frame it looks under the pointer's position (Pointer.current, which the host sets) through the event
// system's raycasters and moves the hover to the object on top (exit, then enter); when its left-click action is
// pressed it sends down to that object (or up its hierarchy), and on release up to the pressed object and click when
// the pointer is still over it.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        [SerializeField] private InputActionReference m_LeftClickAction;

        private readonly List<RaycastResult> _raycasts = new List<RaycastResult>();
        private PointerEventData _pointerData;

        /// <summary>The action of the pointer's left button.</summary>
        public InputActionReference leftClick
        {
            get => m_LeftClickAction;
            set => m_LeftClickAction = value;
        }

        public override void Process()
        {
            var pointer = Pointer.current;
            if (pointer == null)
            {
                return;
            }

            var data = _pointerData ??= new PointerEventData(eventSystem);
            data.position = pointer.position.ReadValue();
            eventSystem.RaycastAll(data, _raycasts);
            data.pointerCurrentRaycast = _raycasts.Count > 0 ? _raycasts[0] : default;
            _raycasts.Clear();
            var over = data.pointerCurrentRaycast.gameObject;
            HandlePointerExitAndEnter(data, over);

            var click = m_LeftClickAction != null ? m_LeftClickAction.action : null;
            if (click == null)
            {
                return;
            }
            if (click.WasPressedThisFrame())
            {
                data.pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler)
                                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            }
            if (click.WasReleasedThisFrame() && data.pointerPress != null)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) == data.pointerPress)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                }
                data.pointerPress = null;
            }
        }
    }
}
