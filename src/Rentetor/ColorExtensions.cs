using UnityEngine;

namespace Rentetor
{
    public static class ColorExtensions
    {
        /// <summary>The same color with the given alpha.</summary>
        public static Color SetAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }
}
