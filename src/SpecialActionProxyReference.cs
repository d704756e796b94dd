/*
 * Asset holding a SpecialActionProxy through the Reference base, creatable from the Unity asset
 * menu.
 */
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SpecialActionProxyReference", menuName = "ValleLia/TacticMap/SpecialActions/SpecialActionProxyReference")]
    public class SpecialActionProxyReference : Reference<SpecialActionProxy>
    {
    }
}
