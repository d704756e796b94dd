namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Null-safe calls on fades: a missing fade is skipped.
    /// </summary>
    public static class CanvasFadeExtensions
    {
        public static void SafeFade(this CanvasFade fade, bool visible)
        {
            if (fade != null)
            {
                fade.Fade(visible);
            }
        }
    }
}
