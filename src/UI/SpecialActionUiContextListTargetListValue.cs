/*
 * List target that passes the incoming contexts to a context list asset through SetItems.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionUiContextListTargetListValue")]
    internal class SpecialActionUiContextListTargetListValue : SpecialActionUiContextListTarget<SpecialActionUiContextList>
    {}
}
