// Stand-in for the Input System's InputActionReference (UnityEngine.InputSystem): an asset that points at an action.
namespace UnityEngine.InputSystem
{
    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private string m_ActionName;
        private InputAction _action;

        /// <summary>The action referenced; a reference made in the editor gets a fresh action named after it.</summary>
        public InputAction action => _action ??= new InputAction(m_ActionName);

        /// <summary>A reference to an action that exists already.</summary>
        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference._action = action;
            return reference;
        }

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    }
}
