using UnityEngine;

namespace Rentetor.Tools.IMGUI
{
    /// <summary>
    /// The styles the debug windows share.
    /// </summary>
    public static class RentetorGUIStyles
    {
        public static GUIStyle BoldLabel { get; } = new GUIStyle();

        public static GUIStyle BoldTitleCentered { get; } = new GUIStyle();

        public static GUIStyle ButtonToggle { get; } = new GUIStyle();
    }
}
