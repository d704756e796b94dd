/*
 * List target that feeds the incoming contexts to a special action list controller.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionUiContextListTargetListController")]
    internal class SpecialActionUiContextListTargetListController : SpecialActionUiContextListTarget<SpecialActionListController>
    {
    }
}
