/*
 * Serializable text source that reads status texts from a status text table.
 */
using Rentetor.Tools;
using System;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
	[Serializable]
	public class StatusTextSource : TextTableSource<Status, StatusTextTable> { }
}
