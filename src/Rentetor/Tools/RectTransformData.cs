using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// The layout of a RectTransform (anchors, pivot, position, size, rotation and scale), kept in data to be applied
    /// again later.
    /// </summary>
    [Serializable]
    public class RectTransformData
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
    }
}
