using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.IMGUI
{
    /// <summary>
    /// Lays out immediate-mode controls in rows that fit a width.
    /// </summary>
    public static class ImguiGridLayout
    {
        private const float ButtonWidth = 120f;

        /// <summary>
        /// One button per item, as many per row as fit in width; returns true and the item when
        /// one is clicked.
        /// </summary>
        public static bool ButtonGrid<T>(float width, IList<T> items, Func<T, string> getLabel, out T clicked)
        {
            clicked = default;
            if (items == null)
            {
                return false;
            }
            int columns = Mathf.Max(1, (int)(width / ButtonWidth));
            bool any = false;
            for (int start = 0; start < items.Count; start += columns)
            {
                using (new GUILayout.HorizontalScope())
                {
                    for (int i = start; i < start + columns && i < items.Count; i++)
                    {
                        if (GUILayout.Button(getLabel(items[i])) && !any)
                        {
                            clicked = items[i];
                            any = true;
                        }
                    }
                }
            }
            return any;
        }
    }
}
