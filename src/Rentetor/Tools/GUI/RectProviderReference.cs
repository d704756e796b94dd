using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Shared slot holding the rect provider to point at; it is itself a provider that answers with the held one's rect.
    /// </summary>
    [CreateAssetMenu(fileName = "RectProviderReference", menuName = "Rentetor/GUI/RectProviderReference")]
    public class RectProviderReference : Reference<IRectProvider>, IRectProvider
    {
        public bool TryGetWorldRect(out Rect rect)
        {
            if (!HasValue)
            {
                rect = default;
                return false;
            }
            return Object.TryGetWorldRect(out rect);
        }
    }
}
