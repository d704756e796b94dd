namespace Rentetor.Tools
{
    /// <summary>
    /// One part of a description, shown in order by the description popup: its kind and its content.
    /// </summary>
    public class DescriptionItem
    {
        public readonly EItemType type;
        public readonly string content;

        public DescriptionItem(EItemType type, string content)
        {
            this.type = type;
            this.content = content;
        }

        public override string ToString() => $"{type}: {content}";
    }
}
