using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Immediate-mode GUI helpers for the debug windows and the debug labels drawn over the world.
    /// </summary>
    public static class IMGUIUtility
    {
        private static readonly Vector2 WorldLabelSize = new Vector2(160f, 60f);
        private static readonly Vector2 WorldButtonSize = new Vector2(60f, 20f);

        /// <summary>
        /// A foldout header; while open, draw fills its content. Returns whether it is open.
        /// </summary>
        public static bool Foldout(bool open, string label, Action draw)
        {
            open = GUILayout.Toggle(open, (open ? "- " : "+ ") + label);
            if (open)
            {
                draw?.Invoke();
            }
            return open;
        }

        /// <summary>
        /// A foldout whose content is drawn in the given colour.
        /// </summary>
        public static bool Foldout(bool open, string label, Color color, Action draw)
        {
            Color previous = UnityEngine.GUI.color;
            UnityEngine.GUI.color = color;
            open = Foldout(open, label, draw);
            UnityEngine.GUI.color = previous;
            return open;
        }

        /// <summary>
        /// A box centred on a world position, as the camera sees it; nothing behind the camera.
        /// </summary>
        public static void GUIBox(Vector3 worldPosition, GUIContent content, Camera camera)
        {
            if (TryGetScreenRect(worldPosition, camera, WorldLabelSize, out Rect rect))
            {
                UnityEngine.GUI.Box(rect, content);
            }
        }

        /// <summary>
        /// A button centred on a world position, as the camera sees it; returns whether it was
        /// clicked.
        /// </summary>
        public static bool GUIButton(Vector3 worldPosition, string label, Camera camera)
        {
            return TryGetScreenRect(worldPosition, camera, WorldButtonSize, out Rect rect) && UnityEngine.GUI.Button(rect, label);
        }

        /// <summary>
        /// The GUI rect around the world position: GUI rects count y from the top of the screen.
        /// </summary>
        private static bool TryGetScreenRect(Vector3 worldPosition, Camera camera, Vector2 size, out Rect rect)
        {
            if (camera == null)
            {
                rect = default;
                return false;
            }
            Vector3 screen = camera.WorldToScreenPoint(worldPosition);
            rect = new Rect(screen.x - size.x / 2f, Screen.height - screen.y - size.y / 2f, size.x, size.y);
            return screen.z >= 0f;
        }
    }
}
