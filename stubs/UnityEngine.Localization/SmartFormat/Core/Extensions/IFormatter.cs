// Stand-in for SmartFormat's extension points (UnityEngine.Localization.SmartFormat.Core.Extensions): a formatter,
// named in a placeholder as {value:name(options):format} or tried for every placeholder without a name, writes the
// current value; a selector is one name of a placeholder's path, {a.b}.
using UnityEngine.Localization.SmartFormat.Core.Parsing;

namespace UnityEngine.Localization.SmartFormat.Core.Extensions
{
    public interface IFormatter
    {
        /// <summary>The names a placeholder uses to ask for this formatter; "" makes it tried for unnamed ones.</summary>
        string[] Names { get; set; }

        /// <summary>Writes the current value and returns true, or returns false to leave it to the next formatter.</summary>
        bool TryEvaluateFormat(IFormattingInfo formattingInfo);
    }

    public abstract class FormatterBase : IFormatter
    {
        private string[] _names;

        public string[] Names
        {
            get => _names ??= DefaultNames;
            set => _names = value;
        }

        public abstract string[] DefaultNames { get; }

        public abstract bool TryEvaluateFormat(IFormattingInfo formattingInfo);
    }

    /// <summary>What a formatter is given: the value, the placeholder's options and nested format, and the output.</summary>
    public interface IFormattingInfo
    {
        object CurrentValue { get; }

        /// <summary>The text between the parentheses after the formatter's name; "" when there are none.</summary>
        string FormatterOptions { get; }

        /// <summary>The nested format after the formatter's name; null when the placeholder has none.</summary>
        Format Format { get; }

        void Write(string text);

        /// <summary>Writes a (nested) format, its placeholders read from the given value.</summary>
        void Write(Format format, object value);
    }

    public interface ISelectorInfo
    {
        /// <summary>The selector's name, as "count" in {count}.</summary>
        string SelectorText { get; }

        /// <summary>The value the selector is read from.</summary>
        object CurrentValue { get; }
    }
}
