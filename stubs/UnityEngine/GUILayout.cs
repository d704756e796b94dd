// Stand-in for UnityEngine.GUILayout, the engine's immediate-mode debug GUI: nothing is drawn and no control is ever
// used, so a button returns false and a toggle returns the value it was given.
using System;

namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options) => false;

        public static bool Button(GUIContent content, params GUILayoutOption[] options) => false;

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => value;

        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        /// <summary>A window at clientRect; as nothing is drawn, its content is not laid out and it stays where it is.</summary>
        public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) =>
            clientRect;

        /// <summary>Lays out the controls made inside it in a row, until it is disposed.</summary>
        public class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options)
            {
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>A layout hint given to a GUILayout control.</summary>
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }
}
