namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Something whose listeners register a callback of type T, called each time it changes.
    /// </summary>
    public interface IUpdateable<in T>
    {
        /// <summary>Adds (toggle true) or removes (toggle false) a change callback.</summary>
        void RegisterUpdateCallback(T callback, bool toggle);
    }
}
