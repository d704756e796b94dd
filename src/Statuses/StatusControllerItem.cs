/*
 * Inspector component that binds the generic UI controller item to statuses, their references and
 * status UI elements.
 */
using Rentetor.Tools.GUI;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [AddComponentMenu("ValleLia/Status/StatusControllerItem")]
	public class StatusControllerItem : UIControllerItem<Status, StatusReference, StatusUiElement, StatusUI>
	{
	}
}
