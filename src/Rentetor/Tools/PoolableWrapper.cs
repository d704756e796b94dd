using System;

namespace Rentetor.Tools
{
    /// <summary>
    /// A pooled box around one value, so a coroutine can hand a result back to its caller; Free or Dispose gives it
    /// back with the value reset to default.
    /// </summary>
    public sealed class PoolableWrapper<T> : IPoolable, IDisposable
    {
        public T value;

        public static PoolableWrapper<T> Pool() => StaticPooler<PoolableWrapper<T>>.Get();

        public void Free() => StaticPooler.Free(this);

        public void Dispose() => Free();

        public void Prepare()
        {
        }

        public void ResetElement() => value = default;
    }
}
