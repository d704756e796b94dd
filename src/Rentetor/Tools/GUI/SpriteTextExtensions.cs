namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Null-safe calls on sprite texts: a missing text is skipped.
    /// </summary>
    public static class SpriteTextExtensions
    {
        public static void SafeSetText(this SpriteText text, string value)
        {
            if (text != null)
            {
                text.SetText(value);
            }
        }
    }
}
