/*
 * Debug window tool that draws the assigned node selector's debug text as a single label each time
 * the tool is drawn.
 */
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.IMGUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class NodeSelectorAdminInterface : BaseAdminInterface
    {
        [SerializeField] private NodeSelector _selector;
        
        protected override void DrawTool(int windowID)
        {
            GUILayout.Label(_selector.DebugText);
        }
    }
}
