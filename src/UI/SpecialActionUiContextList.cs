/*
 * ScriptableObject list of special action contexts, used as the data source by the list controller
 * and by the context selector.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.EventSystems;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "SpecialActionUiContext.list.asset", menuName = "ValleLia/TacticMap/SpecialActions/SpecialActionUiContextList")]
    public class SpecialActionUiContextList : ListValue<SpecialActionUiContext>
    { }
}
