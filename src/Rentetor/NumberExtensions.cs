using System.Globalization;
using UnityEngine;

namespace Rentetor
{
    public static class NumberExtensions
    {
        /// <summary>Whether the value lies between min and max, the bounds included unless exclusive is asked.</summary>
        public static bool InRange(this int value, int min, int max, bool exclusive = false) =>
            exclusive ? value > min && value < max : value >= min && value <= max;

        /// <summary>The value kept between min and max, the bounds included.</summary>
        public static int Clamp(this int value, int min, int max) => Mathf.Clamp(value, min, max);

        /// <summary>The remainder of the division, always between 0 and modulo - 1 (-1 modulo 4 is 3).</summary>
        public static int PositiveModulo(this int value, int modulo)
        {
            var remainder = value % modulo;
            return remainder < 0 ? remainder + modulo : remainder;
        }

        /// <summary>The number written the way the player's culture writes numbers.</summary>
        public static string ToCulture(this int value) => value.ToString(CultureInfo.CurrentCulture);

        public static bool Approximately(this float value, float other) => Mathf.Approximately(value, other);
    }
}
