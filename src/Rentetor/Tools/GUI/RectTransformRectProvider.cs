using System;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// The rectangle of a UI element, as a rect provider: nothing to locate while the element is missing or hidden.
    /// </summary>
    [Serializable]
    public class RectTransformRectProvider : IRectProvider
    {
        [SerializeField] private RectTransform _rect;

        public bool TryGetWorldRect(out Rect rect)
        {
            if (_rect == null || !_rect.gameObject.activeInHierarchy)
            {
                rect = Rect.zero;
                return false;
            }
            rect = _rect.GetWorldRect();
            return true;
        }
    }
}
