/*
 * ScriptableObject runtime table mapping each special action proxy to the element that displays
 * it.
 */
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "SpecialActionElementTable", menuName = "ValleLia/PlayerRun/SpecialActionElementTable")]
    public class SpecialActionElementTable : RuntimeTable<SpecialActionProxy, SpecialActionElement>
    { }
}
