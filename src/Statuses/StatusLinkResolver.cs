/*
 * Turns a text link into a status tooltip description. The link is matched case-insensitively
 * against status unique ids in the table. The result carries a formatted title and, when there is
 * text, a description section.
 */
using Rentetor.Tools;
using System;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
	[CreateAssetMenu(fileName = "StatusLinkResolver", menuName = "ValleLia/Statuses/StatusLinkResolver")]
	internal class StatusLinkResolver : LinkResolverModule
	{
		[SerializeField] private StatusesTable _table;
		[SerializeField] protected Formatter _formatter;
		[SerializeField] private SFormat _titleFormat;

		public override bool TryGetValue(string link, out Description result)
		{
			if (!_table.TryGetMatchUniqueId(link, out Status status, StringComparison.InvariantCultureIgnoreCase))
			{
				result = null;
				return false;
			}

			// When the status has no description, its display name is used instead. A description
			// section is therefore added whenever either of the two is non-empty.
			string description = status.Description;
			if (description.IsNullOrEmpty())
			{
				description = status.DisplayName;
			}
			result = new Description<Status>(status, description);
			string title = _formatter.Format(status, _titleFormat);
			result.AddItem(EItemType.Title, title);
			if (!description.IsNullOrEmpty())
			{
				result.AddItem(EItemType.Description);
			}
			return true;
		}
	}
}
