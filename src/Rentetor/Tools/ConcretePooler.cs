namespace Rentetor.Tools
{
    /// <summary>
    /// A pooler of plain objects created with their parameterless constructor.
    /// </summary>
    public class ConcretePooler<T> : Pooler<T> where T : class, new()
    {
        public ConcretePooler(int initialCount) : base(initialCount)
        {
        }

        protected override T Create() => new T();
    }
}
