// Stand-in for UnityEngine.Time: the clock that EngineLoop.RunFrame advances.
namespace UnityEngine
{
    /// <summary>
    /// realtimeSinceStartup counts from this class's first use, not from application start as in
    /// Unity.
    /// </summary>
    public static class Time
    {
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }
}
