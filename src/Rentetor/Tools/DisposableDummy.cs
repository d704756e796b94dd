using System;

namespace Rentetor.Tools
{
    /// <summary>The scope that does nothing (SDisposableDummy), as a shared instance for a method returning a scope.</summary>
    public static class DisposableDummy
    {
        public static readonly IDisposable Instance = default(SDisposableDummy);
    }
}
