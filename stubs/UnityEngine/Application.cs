// Stand-in for UnityEngine.Application and Screen: the program is always playing, and its window (the host's console)
// keeps the focus; the screen size is the host's.
namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;

        /// <summary>Whether the game's window has the focus: the host's console is the window, and nothing takes it away.</summary>
        public static bool isFocused => true;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }
}
