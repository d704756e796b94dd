// Stand-in for the helpers of Odin's Sirenix.Utilities that the scripts call: the engine-aware null check and the
// whitespace test on strings.
namespace Sirenix.Utilities
{
    public static class UnityExtensions
    {
        /// <summary>True when the object is null or is an engine object that was destroyed.</summary>
        public static bool SafeIsUnityNull(this object obj)
        {
            if (obj is null)
            {
                return true;
            }
            return obj is UnityEngine.Object unityObject && unityObject == null;
        }
    }

    public static class StringExtensions
    {
    }
}
