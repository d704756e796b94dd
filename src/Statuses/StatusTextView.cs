/*
 * Shows the localized text of the current status, taken from a text table.
 */
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [AddComponentMenu("ValleLia/Statuses/StatusTextView")]
    internal class StatusTextView : StatusUiElement
	{
		[SerializeField] private StatusTextTable _table;
		[SerializeField] private LocalizeStringValueTarget _target;

		protected override void SetUp(Status instance)
		{
			// The lookup result is ignored, so a status missing from the table passes on whatever
			// the failed lookup left in the out value.
			_table.TryGetValue(instance, out LocalizedStringHandler text);
			_target.SafeSetValue(text);
		}
	}
}
