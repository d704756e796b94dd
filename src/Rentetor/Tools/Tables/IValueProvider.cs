namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Something that gives a value for an input (a table, a lookup).
    /// </summary>
    public interface IValueProvider<TInput, TOutput>
    {
        bool TryGetValue(TInput input, out TOutput output);
    }
}
