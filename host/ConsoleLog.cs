using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TacticMap.Host
{
    /// <summary>
    /// The console as the game's log reaches it: the rich-text tags the scripts colour their messages with
    /// (&lt;color=red&gt;, &lt;b&gt;...) are dropped, as there is no console to colour them.
    /// </summary>
    public class ConsoleLog : TextWriter
    {
        private static readonly Regex RichTextTags = new Regex("</?(color|b|i|size)(=[^>]*)?>", RegexOptions.Compiled);

        private readonly TextWriter _inner;

        public ConsoleLog(TextWriter inner)
        {
            _inner = inner;
        }

        public override Encoding Encoding => _inner.Encoding;

        public override void Write(char value) => _inner.Write(value);

        public override void Write(string value) => _inner.Write(Strip(value));

        public override void WriteLine(string value) => _inner.WriteLine(Strip(value));

        public override void Flush() => _inner.Flush();

        private static string Strip(string value) => value == null ? null : RichTextTags.Replace(value, "");
    }
}
