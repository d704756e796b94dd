namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Something with an id that stays the same across sessions, to find it again among its kind.
    /// </summary>
    public interface IUniqueId
    {
        string UniqueId { get; }
    }
}
