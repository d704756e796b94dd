using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// Gives a smart variable to the string shown by a localized text target: the variable is set on the target's
    /// handler under the described key, so the text reads it and refreshes when it changes.
    /// </summary>
    [AddComponentMenu("Rentetor/Localization/LocalizeStringVariable")]
    public class LocalizeStringVariable : MonoBehaviour
    {
        [SerializeField] private LocalizeStringValueTarget _target;
        [SerializeField] private LocalizeVariableDescription _variable;

        private LocalizedStringHandler Handler => _target != null ? _target.StringHandler : null;

        private string Key => _variable != null ? _variable.SmartKey : null;

        /// <summary>The variable the handler holds under the key, when it is a <typeparamref name="T"/>.</summary>
        public T GetVariable<T>() where T : class, IVariable
        {
            var handler = Handler;
            var key = Key;
            return handler != null && !string.IsNullOrEmpty(key) ? handler[key] as T : null;
        }

        /// <summary>Sets the variable on the handler under the key (nothing when it already holds that one).</summary>
        public void SetPersistentVariable(IVariable variable)
        {
            var handler = Handler;
            var key = Key;
            if (handler == null || string.IsNullOrEmpty(key) || handler[key] == variable)
            {
                return;
            }
            handler[key] = variable;
        }
    }
}
