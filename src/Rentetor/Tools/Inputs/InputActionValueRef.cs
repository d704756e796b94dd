using System;
using UnityEngine.InputSystem;
using Values;

namespace Rentetor.Tools.Inputs
{
    /// <summary>
    /// Serialized field holding an input action of its own or pointing at a shared one.
    /// </summary>
    [Serializable]
    public class InputActionValueRef : ValueReference<InputAction, InputActionValue>
    {
        public InputActionValueRef()
        {
        }

        public InputActionValueRef(InputAction action) : base(action)
        {
        }
    }
}
