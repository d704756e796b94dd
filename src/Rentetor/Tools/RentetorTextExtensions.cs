using Rentetor.Tools.GUI;

namespace Rentetor.Tools
{
    /// <summary>
    /// Null-safe calls on RentetorTexts: a missing text is skipped. (SafeSetText is the one of GraphicExtensions,
    /// for every text.)
    /// </summary>
    public static class RentetorTextExtensions
    {
        /// <summary>Shows the value as a link to the object; with no arguments, clears the text.</summary>
        public static void SafeSetLink(this RentetorText text, string value = null, IUniqueId link = null)
        {
            if (text != null)
            {
                text.SetLink(value, link);
            }
        }
    }
}
