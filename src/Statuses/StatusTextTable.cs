/*
 * Localized text table keyed by the statuses of a status list.
 */
using Rentetor.Tools.Localization;
using Rentetor.Tools.Tables;
using System.Collections.Generic;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
	[CreateAssetMenu(fileName = "StatusTextTable.textTable.asset", menuName = "ValleLia/StatusesStatusTextTable")]
	public class StatusTextTable : ListValueTextTable<Status, StatusList>
	{
		/// <summary>
		/// Adds the key of each status's localized description as a smart argument, under the
		/// property's name. Entry texts in the editor can then refer to it.
		/// </summary>
		protected override void EditorFillEntrySmartArgs(STextTableEntry item, IDictionary<string, object> args)
		{
			base.EditorFillEntrySmartArgs(item, args);
			args[nameof(Status.LocalizedDescription)] = item.Value.LocalizedDescription.GetKey();
		}
	}
}
