/*
 * Writes the secondary objective into a text field, styled by its status. SetUp formats the
 * objective, appends progression details when available, chooses the ongoing, completed or failed
 * format from the context's secondary status, and expands the result through the formatter.
 * Without a context, the fallback text is written as is.
 */
namespace Rentetor.ValleLia.TacticMap.Objectives
{
    using Rentetor.ValleLia.Characteristics;
    using Rentetor.ValleLia.Missions;
    using Rentetor.ValleLia.Missions.UI;
    using Rentetor.ValleLia.TacticMap.Flow;
    using Rentetor.Tools;
    using UnityEngine;

    internal class SecondaryObjectiveUiElement : ObjectivesContextUiElement
    {
        #region Editor

        [SerializeField] private RentetorText _text;
        [SerializeField] private Formatter _formatter;
        [SerializeField] private MissionObjectiveFormatter _objectiveFormatter;
        [SerializeField] private SFormat _onGoing;
        [SerializeField] private SFormat _completed;
        [SerializeField] private SFormat _failed;
        [SerializeField] private Characteristic _turnsCount;
        [SerializeField] private ObjectiveProgressionDetails _details;
        [SerializeField][ContextualizedText] private string _noObjectiveText = "";
        #endregion

        protected override void SetUp(ObjectivesContext instance)
        {
            if (instance == null)
            {
                // With no context there is no status, so the fallback skips status formatting.
                this._text.SetText(this._noObjectiveText);
                return;
            }

            MissionObjective objective = instance.SecondaryObjective;
            string formattedObjective;
            if (objective == null)
            {
                // The fallback text still goes through status formatting below, unlike the
                // null-context case.
                formattedObjective = this._noObjectiveText;
            }
            else
            {
                formattedObjective = this._objectiveFormatter.Format(objective);
                // Details are appended directly after the formatted objective, with no separator
                // added here.
                if (this._details.TryGetDetails(objective, out var details)) formattedObjective += details;
            }

            // The format is chosen from the status even when no objective exists.
            SFormat format = this.GetFormat(instance.SecondaryStatus);
            formattedObjective = this._formatter.FormatAndExpand(formattedObjective, format);
            this._text.SetText(formattedObjective);
        }

        private SFormat GetFormat(EObjectiveStatus status)
        {
            switch (status)
            {
                case EObjectiveStatus.Completed: return _completed;
                case EObjectiveStatus.Failed: return _failed;
                case EObjectiveStatus.OnGoing: return _onGoing;
                // Any other status gets a default SFormat.
                default: return default;
            }
        }
    }
}
