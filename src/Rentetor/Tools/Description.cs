using System.Collections.Generic;

namespace Rentetor.Tools
{
    /// <summary>
    /// What a tooltip shows of something: its text and the items (title, lines, separators, previews) the popup
    /// shows in order. Description&lt;T&gt; also carries the described object.
    /// </summary>
    public class Description
    {
        private readonly List<DescriptionItem> _items = new List<DescriptionItem>();

        public Description(string text)
        {
            Text = text ?? string.Empty;
        }

        /// <summary>The description's own text, the content of its Description items.</summary>
        public string Text { get; }

        public IReadOnlyList<DescriptionItem> Items => _items;

        /// <summary>
        /// Adds an item; a Description item without content shows the description's own text.
        /// </summary>
        public void AddItem(EItemType type, string content = null)
        {
            _items.Add(new DescriptionItem(type, content == null && type == EItemType.Description ? Text : content));
        }

        public override string ToString() => string.Join("\n", _items);
    }
}
