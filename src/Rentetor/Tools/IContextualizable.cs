using Rentetor.Tools.GUI;

namespace Rentetor.Tools
{
    /// <summary>
    /// Something descriptions and texts can name and link to: its display name, and its unique id as the link key.
    /// </summary>
    public interface IContextualizable : IUniqueId
    {
        string DisplayName { get; }
    }
}
