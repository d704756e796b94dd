using UnityEngine;

namespace Rentetor.Tools.References
{
    /// <summary>
    /// Shared slot holding a UI rectangle, such as the element a popup is anchored to.
    /// </summary>
    [CreateAssetMenu(fileName = "RectTransformReference", menuName = "Rentetor/References/RectTransformReference")]
    public class RectTransformReference : Reference<RectTransform>
    {
        /// <summary>Empties the slot if it still holds this rect; a rect set since then is kept.</summary>
        public void Remove(RectTransform rect)
        {
            RegisterObject(rect, false);
        }
    }
}
