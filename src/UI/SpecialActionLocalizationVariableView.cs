/*
 * Exposes the current special action context as a localization variable that localized strings can
 * read. The variable comes from SafeGetVariable on the localize string variable, or is created
 * when that returns null. It is then cached, and on every set-up it is given the new context and
 * reassigned as the persistent variable.
 */
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [System.Serializable, DisplayName("SpecialAction", null)]
    internal class SpecialActionVariable : UpdateableVariable<SpecialActionUiContext> { }
    internal class SpecialActionLocalizationVariableView : SpecialActionUiElement
    {
        [SerializeField]
        private LocalizeStringVariable _variable;
        private SpecialActionVariable _persistentVariable;

        private SpecialActionVariable PersistentVariable => _persistentVariable ??= _variable.SafeGetVariable<SpecialActionVariable>() ?? new();

        protected override void SetUp(SpecialActionUiContext context)
        {
            var variable = PersistentVariable;
            variable.Value = context;
            _variable.SafeSetPersistentVariable(variable);
        }

        private void OnValueChanged()
        {
            SetUp(Current);
        }
    }
}
