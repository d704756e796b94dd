using UnityEngine;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// Names one smart variable of localized strings: the texts read the variable set under SmartKey ({SmartKey}).
    /// </summary>
    [CreateAssetMenu(fileName = "LocalizeVariableDescription", menuName = "Rentetor/Localization/LocalizeVariableDescription")]
    public class LocalizeVariableDescription : RentetorScriptableObject
    {
        [SerializeField] private string _smartKey;

        public string SmartKey => _smartKey;
    }
}
