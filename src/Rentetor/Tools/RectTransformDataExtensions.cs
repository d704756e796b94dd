/*
 * Serialize copies the seven layout values of a rect into a new RectTransformData, and Load writes
 * them back, so a layout saved from one rect can be restored later or given to another rect.
 */
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Saves a RectTransform's layout into RectTransformData and applies it back.
    /// </summary>
    public static class RectTransformDataExtensions
    {
        public static RectTransformData Serialize(this RectTransform rect)
        {
            // The values are structs, so the data holds copies and later moves of the rect leave
            // it unchanged.
            return new RectTransformData
            {
                anchorMin = rect.anchorMin,
                anchorMax = rect.anchorMax,
                pivot = rect.pivot,
                anchoredPosition = rect.anchoredPosition,
                sizeDelta = rect.sizeDelta,
                localRotation = rect.localRotation,
                localScale = rect.localScale,
            };
        }

        /// <summary>Applies the layout; no data leaves the rect as it is.</summary>
        public static void Load(this RectTransform rect, RectTransformData data)
        {
            if (data == null)
            {
                return;
            }
            rect.anchorMin = data.anchorMin;
            rect.anchorMax = data.anchorMax;
            rect.pivot = data.pivot;
            rect.sizeDelta = data.sizeDelta;
            rect.anchoredPosition = data.anchoredPosition;
            rect.localRotation = data.localRotation;
            rect.localScale = data.localScale;
        }
    }
}
