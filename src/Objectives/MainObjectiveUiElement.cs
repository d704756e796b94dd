/*
 * Shows the main objective's formatted text with its progression details appended when they exist,
 * falling back to a placeholder when there is no context or no main objective. Unlike the plain
 * text element it writes with SetText rather than the safe variant, so the text component is
 * expected to be assigned.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Missions.UI;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

using static Rentetor.Tools.RentetorTextExtensions;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    internal class MainObjectiveUiElement : ObjectivesContextUiElement
    {
        [SerializeField] private RentetorText _text = null;
        [SerializeField] private Formatter _formatter = null;
        [SerializeField] private MissionObjectiveFormatter _objectiveFormatter = null;
        [SerializeField] private Characteristic _turnsCount = null;
        [SerializeField] private ObjectiveProgressionDetails _details = null;

        [SerializeField, ContextualizedText] private string _noObjectiveText = "NO OBJECTIVE";

        protected override void SetUp(ObjectivesContext instance)
        {
            if (instance == null)
            {
                _text.SetText(_noObjectiveText);
            }
            else
            {
                var main = instance.MainObjective;
                var formattedText = main == null ? _noObjectiveText : _objectiveFormatter.Format(main);
                // The details string already starts with the separator from
                // ObjectiveProgressionDetails, so "X" plus ": Y" reads "X: Y". The placeholder
                // text never gets details.
                if (main != null && _details.TryGetDetails(main, out var details)) formattedText += details;
                _text.SetText(formattedText);
            }
        }
    }
}
