/*
 * Sets the shown status as the context of a link trigger, or clears the context with null when no
 * status is shown.
 */
using Rentetor.Tools.GUI.Popups;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
	internal class StatusLinkTriggerView : StatusUiElement
	{
		[SerializeField] private LinkTrigger _trigger;

		protected override void SetUp(Status instance)
		{
			if (instance == null)
				_trigger.SetContext(null);
			else
				_trigger.SetContext(instance);
		}
	}
}
