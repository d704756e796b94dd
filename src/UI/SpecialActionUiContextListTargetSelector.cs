/*
 * List target that passes the incoming contexts to a special action context selector.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionUiContextListTargetSelector")]
    internal class SpecialActionUiContextListTargetSelector : SpecialActionUiContextListTarget<SpecialActionUiContextSelector>
    {
    }
}
