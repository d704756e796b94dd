using System;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Something whose views listen to its changes: a registered callback is called each time it changes.
    /// </summary>
    public interface IUpdateable
    {
        /// <summary>Adds (toggle true) or removes (toggle false) a change callback.</summary>
        void RegisterUpdateCallback(Action callback, bool toggle);
    }
}
