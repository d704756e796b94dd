using System;

namespace Rentetor.Tools
{
    /// <summary>A scope that does nothing, for a method returning a scope when there is nothing to undo.</summary>
    public sealed class DisposableDummy : IDisposable
    {
        public static readonly DisposableDummy Instance = new DisposableDummy();

        private DisposableDummy()
        {
        }

        public void Dispose()
        {
        }
    }
}
