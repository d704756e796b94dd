namespace Rentetor.Tools
{
    /// <summary>
    /// A description of one object, which popups can read to show more of it.
    /// </summary>
    public class Description<T> : Description
    {
        public readonly T context;

        public Description(T context, string text) : base(text)
        {
            this.context = context;
        }
    }
}
