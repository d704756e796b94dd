using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Something that can tell where it is on screen, as a rectangle in world space (to highlight or point at it).
    /// </summary>
    public interface IRectProvider
    {
        /// <summary>False, with an empty rect, when there is nothing to locate.</summary>
        bool TryGetWorldRect(out Rect rect);
    }
}
