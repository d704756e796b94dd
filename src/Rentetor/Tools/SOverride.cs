using System;

namespace Rentetor.Tools
{
    /// <summary>
    /// A value that replaces another one while active is set.
    /// </summary>
    [Serializable]
    public struct SOverride<T>
    {
        public bool active;
        public T value;
    }
}
