// Stand-in for UnityEngine.GUI, the engine's immediate-mode debug GUI with explicit positions: nothing is drawn and no
// control is ever used, so a button returns false. The tint (color) is held.
namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>Draws the content of a window; id is the window's.</summary>
        public delegate void WindowFunction(int id);

        public static Color color { get; set; } = Color.white;

        public static void Box(Rect position, GUIContent content)
        {
        }

        public static bool Button(Rect position, string text) => false;
    }
}
