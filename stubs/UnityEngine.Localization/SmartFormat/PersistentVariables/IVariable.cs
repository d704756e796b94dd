// Stand-in for Localization's persistent variable interfaces (UnityEngine.Localization.SmartFormat.PersistentVariables):
// a value a smart string reads by name, a variable that tells when it changes, and a group of named variables.
using System;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
        /// <summary>The value a placeholder naming this variable is formatted with.</summary>
        object GetSourceValue(ISelectorInfo selector);
    }

    public interface IVariableValueChanged : IVariable
    {
        event Action<IVariable> ValueChanged;
    }

    public interface IVariableGroup
    {
        bool TryGetValue(string key, out IVariable value);
    }
}
