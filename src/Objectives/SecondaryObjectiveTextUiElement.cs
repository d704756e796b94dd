/*
 * Writes the formatted secondary objective into a text field. The configured fallback text is used
 * when there is no context or the context has no secondary objective.
 */
namespace Rentetor.ValleLia.TacticMap.Objectives
{
    using Rentetor.ValleLia.Characteristics;
    using Rentetor.ValleLia.Missions;
    using Rentetor.ValleLia.Missions.UI;
    using Rentetor.ValleLia.TacticMap.Flow;
    using Rentetor.Tools;
    using UnityEngine;

    internal class SecondaryObjectiveTextUiElement : ObjectivesContextUiElement
    {
        #region Editor

        [SerializeField] private RentetorText _text;
        [SerializeField] private Formatter _formatter;
        [SerializeField] private MissionObjectiveFormatter _objectiveFormatter;
        [SerializeField] private Characteristic _turnsCount;
        [SerializeField][ContextualizedText] private string _noObjectiveText = "NO OBJECTIVE";
        #endregion

        protected override void SetUp(ObjectivesContext instance)
        {
            if (instance == null)
            {
                this._text.SafeSetText(this._noObjectiveText);
                return;
            }

            MissionObjective objective = instance.SecondaryObjective;
            string formattedObjective;
            // A context without a secondary objective shows the same fallback as a missing
            // context.
            if (objective == null)
            {
                formattedObjective = this._noObjectiveText;
            }
            else
            {
                // The objective formatter alone decides the wording here; no status styling is
                // applied.
                formattedObjective = this._objectiveFormatter.Format(objective);
            }

            this._text.SafeSetText(formattedObjective);
        }
    }
}
