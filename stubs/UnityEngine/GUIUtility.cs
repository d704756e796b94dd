// Stand-in for UnityEngine.GUIUtility: the system clipboard is a string held in memory.
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
