/*
 * Lets a string be tested for null, empty or all-white-space text with an extension call.
 */
namespace Rentetor
{
    public static class StringExtensions
    {
        /// <summary>
        /// Works on a null receiver too, since the string is passed as an ordinary argument.
        /// </summary>
        public static bool IsNullOrWhitespace(this string text) => string.IsNullOrWhiteSpace(text);
    }
}
