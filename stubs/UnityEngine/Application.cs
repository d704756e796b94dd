// Stand-in for UnityEngine.Application and Screen: the program is always playing; the screen size is the host's.
namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }
}
