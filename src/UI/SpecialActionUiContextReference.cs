/*
 * ScriptableObject holding one special action context, used as the selected item of the context
 * selector.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "SpecialActionUiContextReference", menuName = "ValleLia/TacticMap/SpecialActions/SpecialActionUiContextReference")]
    public class SpecialActionUiContextReference : Tools.References.Reference<SpecialActionUiContext>
    { }
}
