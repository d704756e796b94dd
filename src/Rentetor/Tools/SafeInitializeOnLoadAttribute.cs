using System;

namespace Rentetor.Tools
{
    /// <summary>
    /// Marks a class whose static state must be valid on the first use after a load, so it does not rely on a
    /// domain reload to reset it. A marker: nothing reads it at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SafeInitializeOnLoadAttribute : Attribute
    {
    }
}
