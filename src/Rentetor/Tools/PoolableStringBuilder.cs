using System;
using System.Text;

namespace Rentetor.Tools
{
    /// <summary>
    /// A string builder borrowed from the static pool; Free or Dispose gives it back emptied.
    /// </summary>
    public sealed class PoolableStringBuilder : IPoolable, IDisposable
    {
        public StringBuilder Builder { get; } = new StringBuilder();

        public static PoolableStringBuilder Pool(out StringBuilder builder)
        {
            var pooled = StaticPooler<PoolableStringBuilder>.Get();
            builder = pooled.Builder;
            return pooled;
        }

        public void Free() => StaticPooler.Free(this);

        public void Dispose() => Free();

        public void Prepare()
        {
        }

        public void ResetElement() => Builder.Clear();
    }
}
