// Stand-in for UnityEngine.UI.Selectable: the base of UI controls the user can use (buttons...); it holds whether the
// control is interactable.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>Whether the control can be used: interactable, on an enabled component of an active object.</summary>
        public virtual bool IsInteractable() => m_Interactable && isActiveAndEnabled;
    }
}
