using System;

namespace Rentetor.Extensions.StringExt
{
    public static class StringExtensions
    {
        /// <summary>Whether both texts are equal, case ignored (two nulls are equal).</summary>
        public static bool CompareIgnoreCase(this string text, string other) =>
            string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
    }
}
