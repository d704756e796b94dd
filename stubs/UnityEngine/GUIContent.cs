// Stand-in for UnityEngine.GUIContent and GUIStyle, what an immediate-mode GUI control shows and how; they hold their
// values only, as nothing is drawn.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text, string tooltip = "")
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public string text { get; set; }

        public string tooltip { get; set; }
    }

    public class GUIStyle
    {
    }
}
