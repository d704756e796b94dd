namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// What a selector item tells when it is picked.
    /// </summary>
    public interface ISelector<in T>
    {
        void Select(T item);
    }
}
