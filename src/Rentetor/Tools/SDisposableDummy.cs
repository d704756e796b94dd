using System;

namespace Rentetor.Tools
{
    /// <summary>A scope that does nothing, as a value (its default is ready to use).</summary>
    public struct SDisposableDummy : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
