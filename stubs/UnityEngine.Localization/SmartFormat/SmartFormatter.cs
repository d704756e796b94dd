// Stand-in for SmartFormat's formatter (UnityEngine.Localization.SmartFormat): formats a smart string. A placeholder's
// first selector names a local variable of the string, an argument by index ({0}) or a member of the first argument;
// the next ones read variable groups, dictionaries, lists and members (property, field, parameterless method). The
// value is then written by the formatter the placeholder names, else by the first unnamed one that accepts it, else
// by the conditional options ("{flag:yes|no}"), else as text: the nested format read from the value when it has placeholders, else the value's own text with the nested
// format as its .NET format ({0:N2}). A placeholder that cannot be read
// stays in the text as written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.Core.Parsing;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization.SmartFormat
{
    /// <summary>
    /// Format parses each format string once into _cache, then Write and WritePlaceholder walk it.
    /// Selectors are resolved through TrySelect with one shared Context, and the value goes to a
    /// formatter, the two-option conditional or WriteDefault. Numbers and dates are always written
    /// with the invariant culture here, whereas the library formats them with the provider it is
    /// given or the current culture.
    /// </summary>
    public class SmartFormatter
    {
        private readonly Dictionary<string, Format> _cache = new Dictionary<string, Format>();

        public List<IFormatter> FormatterExtensions { get; } = new List<IFormatter>();

        /// <summary>Adds formatters; a placeholder can then name them, and the unnamed ones are tried in order.</summary>
        public void AddExtensions(params IFormatter[] formatters)
        {
            FormatterExtensions.AddRange(formatters);
        }

        public string Format(string format, params object[] args) => Format(format, args, null);

        /// <summary>Formats with the arguments and a string's own variables (either may be null).</summary>
        internal string Format(string format, IList<object> args, IVariableGroup localVariables)
        {
            if (string.IsNullOrEmpty(format))
            {
                return format ?? "";
            }
            if (!_cache.TryGetValue(format, out var parsed))
            {
                _cache[format] = parsed = Core.Parsing.Format.Parse(format);
            }
            var output = new StringBuilder();
            var context = new Context(args, localVariables);
            Write(output, parsed, args != null && args.Count > 0 ? args[0] : null, context);
            return output.ToString();
        }

        private void Write(StringBuilder output, Format format, object current, Context context)
        {
            foreach (var item in format.Items)
            {
                if (item is string literal)
                {
                    output.Append(literal);
                }
                else
                {
                    WritePlaceholder(output, (Placeholder)item, current, context);
                }
            }
        }

        private void WritePlaceholder(StringBuilder output, Placeholder placeholder, object current, Context context)
        {
            var value = current;
            for (var i = 0; i < placeholder.Selectors.Length; i++)
            {
                // A nested placeholder that its value cannot answer reads the outer scope, the first argument.
                if (!TrySelect(value, placeholder.Selectors[i], i == 0, context, out value)
                    && !(i == 0 && context.Args is { Count: > 0 } && !ReferenceEquals(current, context.Args[0])
                         && TrySelect(context.Args[0], placeholder.Selectors[i], true, context, out value)))
                {
                    output.Append(placeholder.RawText);
                    return;
                }
            }
            if (value is IVariable variable)
            {
                value = variable.GetSourceValue(new SelectorInfo("", value));
            }

            if (placeholder.FormatterName.Length > 0)
            {
                var named = FormatterExtensions.Find(f => Array.IndexOf(f.Names, placeholder.FormatterName) >= 0);
                if (named != null)
                {
                    if (named.TryEvaluateFormat(new FormattingInfo(this, context, output, value, placeholder.FormatterOptions, placeholder.FormatText)))
                    {
                        return;
                    }
                }
                else
                {
                    // Not a formatter's name: the text after ':' is the nested format, as in {time:HH:mm}.
                    WriteDefault(output, value, placeholder.AfterColon, context);
                    return;
                }
            }
            else
            {
                var info = new FormattingInfo(this, context, output, value, "", placeholder.FormatText);
                foreach (var formatter in FormatterExtensions)
                {
                    if (Array.IndexOf(formatter.Names, "") >= 0 && formatter.TryEvaluateFormat(info))
                    {
                        return;
                    }
                }
            }
            if (!TryWriteConditional(output, value, placeholder.FormatText, context))
            {
                WriteDefault(output, value, placeholder.FormatText, context);
            }
        }

        /// <summary>
        /// The conditional formatter the engine's formatter has by default: "{flag:yes|no}" writes the first option for
        /// true, a non-empty string or any other object, and the second for false, null or an empty string.
        /// </summary>
        private bool TryWriteConditional(StringBuilder output, object value, string formatText, Context context)
        {
            var options = SplitOptions(formatText ?? "");
            // Only a bool, a string or an object that is not IConvertible, with exactly two
            // options, takes this path here. The library's conditional formatter also picks among
            // options for numbers and dates; here those values fall through to WriteDefault with
            // the whole option text as their format.
            if (options.Count != 2 || value is IConvertible and not (bool or string))
            {
                return false;
            }
            var chosen = value is bool flag ? flag : value is string text ? text.Length > 0 : value != null;
            Write(output, Core.Parsing.Format.Parse(options[chosen ? 0 : 1]), value, context);
            return true;
        }

        /// <summary>Splits a format on the '|' that are not inside a nested placeholder.</summary>
        private static List<string> SplitOptions(string formatText)
        {
            var options = new List<string>();
            var depth = 0;
            var start = 0;
            for (var i = 0; i < formatText.Length; i++)
            {
                switch (formatText[i])
                {
                    case '{':
                        depth++;
                        break;
                    case '}':
                        depth--;
                        break;
                    case '|' when depth == 0:
                        options.Add(formatText.Substring(start, i - start));
                        start = i + 1;
                        break;
                }
            }
            options.Add(formatText.Substring(start));
            return options;
        }

        private void WriteDefault(StringBuilder output, object value, string formatText, Context context)
        {
            if (string.IsNullOrEmpty(formatText))
            {
                output.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            var nested = Core.Parsing.Format.Parse(formatText);
            if (nested.HasPlaceholders)
            {
                Write(output, nested, value, context);
                return;
            }
            output.Append(value is IFormattable formattable
                ? formattable.ToString(formatText, CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static bool TrySelect(object current, string selector, bool first, Context context, out object result)
        {
            if (first)
            {
                if (int.TryParse(selector, NumberStyles.None, CultureInfo.InvariantCulture, out var index) && context.Args != null)
                {
                    result = index < context.Args.Count ? context.Args[index] : null;
                    return index < context.Args.Count;
                }
                if (context.LocalVariables != null && context.LocalVariables.TryGetValue(selector, out var local))
                {
                    result = local;
                    return true;
                }
            }
            if (current is IVariableGroup group && group.TryGetValue(selector, out var inGroup))
            {
                result = inGroup;
                return true;
            }
            if (current is IVariable variable)
            {
                current = variable.GetSourceValue(new SelectorInfo(selector, current));
            }
            if (current == null)
            {
                result = null;
                return false;
            }
            if (current is IDictionary dictionary)
            {
                if (dictionary.Contains(selector))
                {
                    result = dictionary[selector];
                    return true;
                }
            }
            else if (current is IList list && int.TryParse(selector, NumberStyles.None, CultureInfo.InvariantCulture, out var item))
            {
                result = item < list.Count ? list[item] : null;
                return item < list.Count;
            }
            return TrySelectMember(current, selector, out result);
        }

        private static bool TrySelectMember(object current, string selector, out object result)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
            var type = current.GetType();
            var property = type.GetProperty(selector, flags);
            if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead)
            {
                result = property.GetValue(current);
                return true;
            }
            var field = type.GetField(selector, flags);
            if (field != null)
            {
                result = field.GetValue(current);
                return true;
            }
            var method = type.GetMethod(selector, flags, null, Type.EmptyTypes, null);
            if (method != null && method.ReturnType != typeof(void))
            {
                result = method.Invoke(current, null);
                return true;
            }
            result = null;
            return false;
        }

        internal sealed class Context
        {
            internal Context(IList<object> args, IVariableGroup localVariables)
            {
                Args = args;
                LocalVariables = localVariables;
            }

            internal IList<object> Args { get; }

            internal IVariableGroup LocalVariables { get; }
        }

        private sealed class SelectorInfo : ISelectorInfo
        {
            internal SelectorInfo(string selectorText, object currentValue)
            {
                SelectorText = selectorText;
                CurrentValue = currentValue;
            }

            public string SelectorText { get; }

            public object CurrentValue { get; }
        }

        private sealed class FormattingInfo : IFormattingInfo
        {
            private readonly SmartFormatter _formatter;
            private readonly Context _context;
            private readonly StringBuilder _output;
            private readonly string _formatText;
            private Format _format;

            internal FormattingInfo(SmartFormatter formatter, Context context, StringBuilder output, object value, string options, string formatText)
            {
                _formatter = formatter;
                _context = context;
                _output = output;
                CurrentValue = value;
                FormatterOptions = options;
                _formatText = formatText;
            }

            public object CurrentValue { get; }

            public string FormatterOptions { get; }

            public Format Format => _formatText == null ? null : _format ??= Core.Parsing.Format.Parse(_formatText);

            public void Write(string text)
            {
                _output.Append(text);
            }

            public void Write(Format format, object value)
            {
                _formatter.Write(_output, format, value, _context);
            }
        }
    }
}
