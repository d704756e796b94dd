// Stand-in for SmartFormat's parsed format (UnityEngine.Localization.SmartFormat.Core.Parsing): literal text and
// placeholders, {selector.selector:formatter(options):nested format}. Backslash escapes a brace or a backslash, and
// \n is a new line.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Localization.SmartFormat.Core.Parsing
{
    /// <summary>
    /// Parses a format string into literal runs and placeholders: Parse turns \{, \}, \\ and \n
    /// into literal characters, leaves a '{' with no matching '}' as literal text (FindClosing
    /// counts brace depth and skips the character after each backslash), and hands each matched {…}
    /// to Placeholder.Parse. Placeholder.Parse splits at the first ':' outside nested braces into
    /// dot-separated selectors. After that ':' it reads a name of letters, digits or '_', then
    /// optional (options), then a nested format after another ':'. So {n:plural(x):{0} items} gives
    /// selector n, formatter plural, options x and nested format "{0} items", while {n:N2} gives no
    /// formatter name and "N2" as the nested format.
    /// </summary>
    public class Format
    {
        private readonly string _text;

        private Format(string text, List<object> items)
        {
            _text = text;
            Items = items;
        }

        /// <summary>Literal strings and placeholders, in order.</summary>
        internal List<object> Items { get; }

        internal bool HasPlaceholders => Items.Exists(i => i is Placeholder);

        public override string ToString() => _text;

        internal static Format Parse(string text)
        {
            var items = new List<object>();
            var literal = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\\' && i + 1 < text.Length && "{}\\n".IndexOf(text[i + 1]) >= 0)
                {
                    i++;
                    literal.Append(text[i] == 'n' ? '\n' : text[i]);
                    continue;
                }
                var close = c == '{' ? FindClosing(text, i) : -1;
                if (close < 0)
                {
                    literal.Append(c);
                    continue;
                }
                if (literal.Length > 0)
                {
                    items.Add(literal.ToString());
                    literal.Clear();
                }
                items.Add(Placeholder.Parse(text.Substring(i, close - i + 1)));
                i = close;
            }
            if (literal.Length > 0)
            {
                items.Add(literal.ToString());
            }
            return new Format(text, items);
        }

        /// <summary>The index of the brace closing the one at <paramref name="open"/>; -1 when it is not closed.</summary>
        internal static int FindClosing(string text, int open)
        {
            var depth = 0;
            for (var i = open; i < text.Length; i++)
            {
                switch (text[i])
                {
                    case '\\':
                        i++;
                        break;
                    case '{':
                        depth++;
                        break;
                    case '}':
                        if (--depth == 0)
                        {
                            return i;
                        }
                        break;
                }
            }
            return -1;
        }
    }

    /// <summary>One {…} of a format: the selectors, the formatter asked for (may be empty) and the nested format.</summary>
    internal sealed class Placeholder
    {
        private Placeholder(string rawText, string[] selectors, string formatterName, string formatterOptions, string format)
        {
            RawText = rawText;
            Selectors = selectors;
            FormatterName = formatterName;
            FormatterOptions = formatterOptions;
            FormatText = format;
        }

        internal string RawText { get; }

        internal string[] Selectors { get; }

        internal string FormatterName { get; }

        internal string FormatterOptions { get; }

        /// <summary>The whole text after the first ':' (formatter name included); null without one.</summary>
        internal string AfterColon { get; private set; }

        /// <summary>The nested format after the formatter's name; null without one.</summary>
        internal string FormatText { get; }

        internal static Placeholder Parse(string rawText)
        {
            var content = rawText.Substring(1, rawText.Length - 2);
            var colon = IndexOutsideBraces(content, ':');
            var selectorText = colon < 0 ? content : content.Substring(0, colon);
            var selectors = selectorText.Trim().Length == 0 ? new string[0] : selectorText.Trim().Split('.');
            if (colon < 0)
            {
                return new Placeholder(rawText, selectors, "", "", null);
            }
            var rest = content.Substring(colon + 1);
            var name = 0;
            while (name < rest.Length && (char.IsLetterOrDigit(rest[name]) || rest[name] == '_'))
            {
                name++;
            }
            var options = "";
            var end = name;
            if (name > 0 && end < rest.Length && rest[end] == '(')
            {
                var closeOptions = rest.IndexOf(')', end);
                if (closeOptions > 0)
                {
                    options = rest.Substring(end + 1, closeOptions - end - 1);
                    end = closeOptions + 1;
                }
            }
            Placeholder placeholder;
            if (name > 0 && end < rest.Length && rest[end] == ':')
            {
                placeholder = new Placeholder(rawText, selectors, rest.Substring(0, name), options, rest.Substring(end + 1));
            }
            else if (name > 0 && end > name && end == rest.Length)
            {
                // {value:name(options)}: a formatter without a nested format.
                placeholder = new Placeholder(rawText, selectors, rest.Substring(0, name), options, null);
            }
            else
            {
                placeholder = new Placeholder(rawText, selectors, "", "", rest);
            }
            placeholder.AfterColon = rest;
            return placeholder;
        }

        private static int IndexOutsideBraces(string text, char c)
        {
            var depth = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\')
                {
                    i++;
                }
                else if (text[i] == '{')
                {
                    depth++;
                }
                else if (text[i] == '}')
                {
                    depth--;
                }
                else if (text[i] == c && depth == 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
