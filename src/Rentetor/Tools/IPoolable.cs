using System;

namespace Rentetor.Tools
{
    /// <summary>
    /// An element that a pooler hands out and takes back: Prepare runs when it is handed out, ResetElement when it
    /// is given back, so a reused element starts clean. Disposing an element gives it back to the static pool of its
    /// type, unless the element disposes otherwise.
    /// </summary>
    public interface IPoolable : IDisposable
    {
        void Prepare();

        void ResetElement();

        void IDisposable.Dispose() => StaticPooler.Free(this);
    }
}
