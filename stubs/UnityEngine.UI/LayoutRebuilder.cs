// Stand-in for UnityEngine.UI.LayoutRebuilder: asks for a UI layout to be rebuilt. Layout groups are not modelled, so
// there is nothing to rebuild.
namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}
