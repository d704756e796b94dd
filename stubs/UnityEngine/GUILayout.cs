// Stand-in for UnityEngine.GUILayout, the engine's immediate-mode debug GUI: nothing is drawn or laid out; each control
// is recorded in the frame's GUI pass (GUIEvents), a window draws its content at once, and a button or a toggle answers
// a click the host queued on its label: the button returns true once, the toggle the opposite of its value.
using System;

namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUIEvents.Draw("label", text);
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIEvents.Draw("label", text);
        }

        public static bool Button(string text, params GUILayoutOption[] options) => GUIEvents.Draw("button", text);

        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GUIEvents.Draw("button", content?.text);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) =>
            GUIEvents.Draw("toggle", text, value ? "on" : "off") ? !value : value;

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) =>
            Toggle(value, text, options);

        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        /// <summary>A window at clientRect: its content is drawn at once; as nothing is laid out, it stays where it is.</summary>
        public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUIEvents.Draw("window", text);
            GUIEvents.DrawInside(func, id);
            return clientRect;
        }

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
