using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Shows which input performs the action: the action's name goes into a text, hidden while there is no action.
    /// </summary>
    [AddComponentMenu("Rentetor/ValueTarget/InputActionTarget")]
    public class InputActionTarget : ValueTarget<InputAction>
    {
        [SerializeField] private TMP_Text _text;

        protected override void UpdateTarget(InputAction value)
        {
            if (_text != null)
            {
                _text.text = value != null ? value.name : string.Empty;
                _text.gameObject.SetActive(value != null);
            }
        }
    }
}
