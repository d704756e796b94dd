// The host-facing part of the immediate-mode GUI stand-in (GUI, GUILayout): the engine's GUI pass and its input events.
// Each frame the engine loop sends OnGUI to the running behaviours between BeginPass and EndPass; every control drawn
// in that pass is recorded, so the host can list what the last frame drew. A click the host queues on a label is taken
// by the control drawn with that label in the next pass (the n-th one when several have it): that control answers
// true once. A click no control takes is dropped at the end of the pass, as a click beside every control is.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUIEvents
    {
        private static List<Control> _drawing = new List<Control>();
        private static string _clickLabel;
        private static int _clickIndex;
        private static int _seen;
        private static int _depth;

        /// <summary>
        /// One control of a GUI pass: its kind (window, label, button, toggle, box), its text, the value it shows, and
        /// for a control placed on the screen, its rect (GUI coordinates: y from the top).
        /// </summary>
        public readonly struct Control
        {
            public Control(string kind, string text, string value, int depth, Rect? position)
            {
                Kind = kind;
                Text = text;
                Value = value;
                Depth = depth;
                Position = position;
            }

            public string Kind { get; }
            public string Text { get; }
            public string Value { get; }

            /// <summary>How deep in windows the control is drawn (0 outside any window).</summary>
            public int Depth { get; }

            public Rect? Position { get; }
        }

        /// <summary>The controls drawn by the last GUI pass, in the order they were drawn.</summary>
        public static IReadOnlyList<Control> LastFrame { get; private set; } = new List<Control>();

        /// <summary>Whether the latest queued click was taken by a control.</summary>
        public static bool LastClickTaken { get; private set; }

        /// <summary>Host: a click on the control labelled so in the next GUI pass; index 1 is the first drawn with it.</summary>
        public static void QueueClick(string label, int index = 1)
        {
            _clickLabel = label;
            _clickIndex = index;
            LastClickTaken = false;
        }

        internal static void BeginPass()
        {
            _drawing = new List<Control>();
            _seen = 0;
            _depth = 0;
        }

        internal static void EndPass()
        {
            LastFrame = _drawing;
            _clickLabel = null;
        }

        /// <summary>Records a control; true when it takes the queued click.</summary>
        internal static bool Draw(string kind, string text, string value = null, Rect? position = null)
        {
            _drawing.Add(new Control(kind, text, value, _depth, position));
            if (_clickLabel == null || text != _clickLabel || ++_seen < _clickIndex)
            {
                return false;
            }

            _clickLabel = null;
            LastClickTaken = true;
            return true;
        }

        /// <summary>Draws a window's content one level deeper.</summary>
        internal static void DrawInside(GUI.WindowFunction func, int id)
        {
            _depth++;
            try
            {
                func(id);
            }
            finally
            {
                _depth--;
            }
        }
    }
}
