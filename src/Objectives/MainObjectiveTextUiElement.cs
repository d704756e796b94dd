/*
 * Shows the main objective's formatted text in a text component. When there is no context, or the
 * context has no main objective, it shows a configurable placeholder string instead. Writes go
 * through SafeSetText.
 */
using Rentetor.Tools;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;
using Rentetor.ValleLia.Missions.UI;

using static Rentetor.Tools.RentetorTextExtensions;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    internal class MainObjectiveTextUiElement : ObjectivesContextUiElement
    {
        [SerializeField] private RentetorText _text = null;
        [SerializeField] private Formatter _formatter = null;
        [SerializeField] private MissionObjectiveFormatter _objectiveFormatter = null;
        [SerializeField] private Characteristic _turnsCount = null;

        [SerializeField, ContextualizedText] private string _noObjectiveText = "NO OBJECTIVE";

        protected override void SetUp(ObjectivesContext instance)
        {
            if (instance == null)
            {
                _text.SafeSetText(_noObjectiveText);
            }
            else
            {
                var main = instance.MainObjective;
                // The objective formatter is called only for a non-null main objective; a null one
                // gets the same placeholder as a missing context.
                var formattedText = main == null ? _noObjectiveText : _objectiveFormatter.Format(main);
                _text.SafeSetText(formattedText);
            }
        }
    }
}
