// Stand-in for UnityEngine.GUI, the engine's immediate-mode debug GUI with explicit positions: nothing is drawn; each
// control is recorded in the frame's GUI pass, and a button answers true once when the host clicked its label
// (GUIEvents). The tint (color) is held.
namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>Draws the content of a window; id is the window's.</summary>
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;

        public static void Box(Rect position, GUIContent content)
        {
            GUIEvents.Draw("box", content?.text, null, position);
        }

        public static bool Button(Rect position, string text) => GUIEvents.Draw("button", text, null, position);
    }
}
