using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Rentetor.Tools.Tutorials
{
    /// <summary>
    /// A tutorial hint: its text, the conditions under which it is offered and those under which
    /// the player has done what it asks.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialTooltip", menuName = "Rentetor/Tutorials/TutorialTooltip")]
    public class TutorialTooltip : RentetorScriptableObject
    {
        [SerializeField] private LocalizedString _text = new LocalizedString();
        [SerializeField] private List<TutorialCondition> _conditions = new List<TutorialCondition>();
        [SerializeField] private List<TutorialCondition> _validateConditions = new List<TutorialCondition>();

        public string Text => _text.GetLocalizedString();

        /// <summary>
        /// Offered when every condition holds.
        /// </summary>
        public bool CanShow() => AreValid(_conditions);

        /// <summary>
        /// Done when every validate condition holds.
        /// </summary>
        public bool IsValidated() => AreValid(_validateConditions);

        private static bool AreValid(List<TutorialCondition> conditions)
        {
            foreach (TutorialCondition condition in conditions)
            {
                if (condition != null && !condition.IsValid())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
