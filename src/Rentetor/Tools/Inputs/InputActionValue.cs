using UnityEngine;
using UnityEngine.InputSystem;
using Values;

namespace Rentetor.Tools.Inputs
{
    /// <summary>
    /// Asset holding an input action shared by the components that read it.
    /// </summary>
    [CreateAssetMenu(fileName = "InputActionValue", menuName = "Rentetor/Values/InputActionValue")]
    public class InputActionValue : Value<InputAction>
    {
    }
}
