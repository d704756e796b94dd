using UnityEngine;

namespace Rentetor.Tools
{
    public static class ApplicationUtility
    {
        /// <summary>Whether the scripts run in the editor outside of play (previews, inspectors).</summary>
        public static bool IsEditorNotPlaying() => Application.isEditor && !Application.isPlaying;
    }
}
